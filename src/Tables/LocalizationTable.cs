/*
 * Loads rows that map a key to its text in several languages, and resolves a key to the text for
 * the current UI culture. ReadHeader must run before any ReadLine, since it records which language
 * each column holds; TableBase's constructor calls them in that order. Get, the indexer and
 * GetFormat share one fallback chain.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Launcher.Tables
{
    public class LocalizationTable : TableBase<LocalizationTable, string, List<Locale>>
    {
        private Language[] _languageOrder = null!;

        public LocalizationTable()
            : base(GetManifestStream("LauncherLocalizationTable.csv"))
        {
        }

        protected override void ReadHeader(string[] line)
        {
            // Index 0 is the key column and stays unset. A header code not matched below keeps the
            // enum's default value.
            _languageOrder = new Language[line.Length];
            for (int Index = 1; Index < line.Length; Index++)
            {
                if (line[Index].Equals("kr", StringComparison.OrdinalIgnoreCase))
                {
                    _languageOrder[Index] = Language.Korean;
                }

                if (line[Index].Equals("en", StringComparison.OrdinalIgnoreCase))
                {
                    _languageOrder[Index] = Language.English;
                }

                if (line[Index].Equals("tw", StringComparison.OrdinalIgnoreCase))
                {
                    _languageOrder[Index] = Language.TraditionalChinese;
                }

                if (line[Index].Equals("jp", StringComparison.OrdinalIgnoreCase))
                {
                    _languageOrder[Index] = Language.Japanese;
                }

                if (line[Index].Equals("comment", StringComparison.OrdinalIgnoreCase))
                {
                    _languageOrder[Index] = Language.None;
                }
            }
        }

        protected override (string, List<Locale>) ReadLine(string[] words)
        {
            // A literal backslash-n in the file becomes a real newline, so keys match strings that
            // contain line breaks.
            string Key = words[0].Replace("\\n", "\n");

            var Locales = new List<Locale>();

            // Only columns 1 to 6 are read, whatever the row length, and comment columns are
            // skipped.
            int Length = Math.Min(words.Length, 7);
            for (int Index = 1; Index < Length; Index++)
            {
                if (_languageOrder[Index] == Language.None)
                {
                    continue;
                }

                Locales.Add(new Locale()
                {
                    Language = _languageOrder[Index],
                    Value = words[Index].Replace("\\n", "\n")
                });
            }

            return (Key, Locales);
        }

        /// <summary>
        /// Hides the base Get so that it returns text instead of the list. The fallback order is
        /// the current UI language, then English, then the first stored entry, then the key itself.
        /// For example, a Japanese UI whose row has only kr and en filled gets the en text.
        /// </summary>
        public new virtual string Get(string key)
        {
            var Locales = base.Get(key);
            if (Locales is null)
            {
                return key ?? string.Empty;
            }

            Locale? Locale = Locales.Find(locale => locale.Language == GetLanguage());
            Locale ??= Locales.Find(locale => locale.Language == Language.English);
            return Locale is not null ? Locale.Value : Locales.Count > 0 ? Locales[0].Value : key ?? string.Empty;
        }

        /// <summary>
        /// If the key is missing, the key itself is used as the format string.
        /// </summary>
        public string GetFormat(string key, params object[] args)
        {
            return string.Format(Get(key), args);
        }

        public string this[string key] => Get(key);

        public static Language GetLanguage()
        {
            var Culture = CultureInfo.CurrentUICulture;

            if (Culture.TwoLetterISOLanguageName == "ko")
            {
                return Language.Korean;
            }

            // zh-HK, zh-MO and any name starting with zh-TW count as Traditional Chinese. Other
            // Chinese cultures such as zh-CN fall through to English.
            if (Culture.Name is "zh-HK" or "zh-MO" || Culture.Name.IndexOf("zh-TW", StringComparison.Ordinal) == 0)
            {
                return Language.TraditionalChinese;
            }

            if (Culture.TwoLetterISOLanguageName == "ja")
            {
                return Language.Japanese;
            }

            return Language.English;
        }
    }
}
