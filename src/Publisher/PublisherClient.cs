using System;
using System.Globalization;
using System.Threading.Tasks;
using Launcher.Diagnostics;
using Launcher.Publisher.Brarolia;

namespace Launcher.Publisher
{
    /// <summary>
    /// The publisher's app info and the player's country, fetched once at start.
    /// </summary>
    public static class PublisherClient
    {
        private static TimeSpan _serverTimeOffset = TimeSpan.Zero;

        public static ClientInitializeStatus Status { get; private set; } = ClientInitializeStatus.NotInitialized;

        public static string CdnAddress { get; private set; } = string.Empty;

        public static bool IsMaintenance { get; private set; }

        /// <summary>
        /// Empty until known.
        /// </summary>
        public static string GeoCountryCode { get; private set; } = string.Empty;

        /// <summary>
        /// UTC: the server's time when it sent one, moving on with the local clock, else the local
        /// UTC time.
        /// </summary>
        public static DateTime CurrentServerTime => DateTime.UtcNow + _serverTimeOffset;

        public static event EventHandler? InitializeDone;

        /// <summary>
        /// Tries up to MaximumPublisherInitializeRetryCount times; false when every try failed.
        /// </summary>
        public static async Task<bool> InitializeAsync()
        {
            for (int tryCount = 1; tryCount <= BuildConstant.MaximumPublisherInitializeRetryCount; tryCount++)
            {
                try
                {
                    AppInfo appInfo = await new AppInfoRequest().RequestAsync();
                    var geoCountryCode = await new GeoCountryCodeRequest().RequestAsync();

                    CdnAddress = appInfo.CdnAddress;
                    IsMaintenance = appInfo.IsMaintenance;
                    GeoCountryCode = geoCountryCode.IsoCountryCode ?? string.Empty;
                    _serverTimeOffset = DateTime.TryParse(appInfo.CurrentTime, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out DateTime serverTime)
                        ? serverTime - DateTime.UtcNow
                        : TimeSpan.Zero;

                    Status = ClientInitializeStatus.Initialized;
                    InitializeDone?.Invoke(null, EventArgs.Empty);
                    return true;
                }
                catch (Exception ex)
                {
                    Q5Log.WriteFormat(LogType.Warning, "Publisher Client Initialize try {0} failed: {1}", tryCount, ex);
                }
            }

            return false;
        }
    }
}
