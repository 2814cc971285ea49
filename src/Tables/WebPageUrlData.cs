/*
 * Holds one page's URL for each region and picks the URL that matches the current UI language.
 */
namespace Launcher.Tables
{
    public class WebPageUrlData
    {
        public readonly string Key;
        public readonly string KoreaUrl;
        public readonly string TaiwanUrl;
        public readonly string AsiaUrl;
        public readonly string JpUrl;

        public WebPageUrlData(string key, string koreaUrl, string taiwanUrl, string asiaUrl, string jpUrl)
        {
            Key = key;
            KoreaUrl = koreaUrl;
            TaiwanUrl = taiwanUrl;
            AsiaUrl = asiaUrl;
            JpUrl = jpUrl;
        }

        /// <summary>
        /// Korean, Traditional Chinese and Japanese each get their own URL; English and any other
        /// language get AsiaUrl.
        /// </summary>
        public string Url
        {
            get
            {
                return LocalizationTable.GetLanguage() switch
                {
                    Language.Korean => KoreaUrl,
                    Language.TraditionalChinese => TaiwanUrl,
                    Language.Japanese => JpUrl,
                    _ => AsiaUrl,
                };
            }
        }
    }
}
