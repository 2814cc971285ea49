/*
 * Shared base for typed API calls: a subclass gives its endpoint path and query parameters, and
 * RequestAsync joins them into a URL and downloads the reply as T.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using Launcher.Utils;

namespace Launcher.Publisher.Brarolia
{
    public abstract class BaseRequest<T>
    {
        private readonly Dictionary<string, string> _parameters = new Dictionary<string, string>();

        protected abstract string EndPoint { get; }

        protected void SetParameter(string key, string value)
        {
            // The indexer overwrites, so setting the same key twice keeps only the last value.
            _parameters[key] = value;
        }

        protected string GetParameter(string key)
        {
            // A key that was never set yields null instead of throwing.
            return _parameters.TryGetValue(key, out string value) ? value : null;
        }

        public async Task<T> RequestAsync()
        {
            // The environment variable, when set, replaces the default base address; EndPoint is
            // appended as is.
            string apiUrl = (Environment.GetEnvironmentVariable("LAUNCHER_API_ADDRESS") ?? "https://api.gamepublisher.example") + EndPoint;
            if (_parameters.Count > 0)
            {
                apiUrl += "?";
                // Keys and values are URL-encoded and joined with "&", for example
                // "?platform=launcher&appVer=1.0".
                apiUrl += string.Join("&", _parameters.Select(kv => HttpUtility.UrlEncode(kv.Key)+"="+HttpUtility.UrlEncode(kv.Value)).ToArray());
            }

            return await DownloadUtils.GetAsObjectAsync<T>(apiUrl);
        }
    }
}
