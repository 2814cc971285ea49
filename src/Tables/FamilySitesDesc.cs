using System;
using System.Globalization;
using System.Linq;

using System.Windows;

namespace Launcher.Tables
{
    [Serializable]
    public struct FamilySitesDesc
    {
        public string Description { get; init; }
        public string ImageUrl { get; init; }
        public string WebUrlKey { get; init; }

        public string[] IsoLanguageCode { get; init; }

        /// <summary>
        /// An empty code list shows the site everywhere. Otherwise it is shown only when the UI
        /// language's two-letter code matches, ignoring case.
        /// </summary>
        public Visibility IsVisible
        {
            get
            {
                // Rows from ReadLine never reach this branch, since splitting an empty column
                // still yields one empty code.
                if (IsoLanguageCode.Length == 0)
                    return Visibility.Visible;

                var languageCode = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;

                return IsoLanguageCode.Any(code => code.Equals(languageCode, StringComparison.OrdinalIgnoreCase)) ? Visibility.Visible : Visibility.Collapsed;
            }
        }
    }
}
