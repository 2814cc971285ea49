using System;
using System.Collections.Generic;
using System.Globalization;

namespace Launcher.Tables
{
	[Serializable]
	public class Locale
	{
		public Language Language;
		public string Value = string.Empty;

		public override string ToString()
		{
			return $"{this.Language}-{this.Value}";
		}
	}

	public class LocalizationTable : TableBase<LocalizationTable, string, List<Locale>>
	{
		public LocalizationTable() : base(GetManifestStream("LauncherLocalizationTable.csv")) { }

		/// <summary>
		/// Column 0 is the key, followed by Korean, Traditional Chinese and English. A literal \n
		/// in the key or in the values becomes a newline.
		/// </summary>
		protected override (string key, List<Locale> val) ReadLine(string[] words)
		{
			string key = words[0].Replace("\\n", "\n");

			var localeList = new List<Locale>();
			// Only columns 1 to 6 are read. A row with a fifth column reaches the default branch
			// and throws.
			int localeCount = Math.Min(words.Length, 7);
			for (int i = 1; i < localeCount; ++i)
			{
				switch (i)
				{
					case 1:
						localeList.Add(new() { Language = Language.Korean, Value = words[i].Replace(@"\n", "\n") });
						break;
					case 2:
						localeList.Add(new() { Language = Language.TraditionalChinese, Value = words[i].Replace(@"\n", "\n") });
						break;
					case 3:
						localeList.Add(new() { Language = Language.English, Value = words[i].Replace(@"\n", "\n") });
						break;
					default:
						throw new NotImplementedException();
				}
			}

			return (key, localeList);
		}

		/// <summary>
		/// Null gives an empty string, and an unknown key is returned unchanged. Text is taken from
		/// the UI language, then English, then the first entry.
		/// </summary>
		public virtual string Get(string? key)
		{
			if (key == null)
				return string.Empty;

			List<Locale>? localeList = base.Get(key);
			if (localeList == null)
			{
				return key;
			}

			var locale = localeList.Find(locale => locale.Language == GetLanguage());
			locale ??= localeList.Find(locale => locale.Language == Language.English);

			if (locale != null)
				return locale.Value;

            return localeList.Count > 0 ? localeList[0].Value : key;
        }

		public string GetFormat(string key, params object[] args)
		{
			return string.Format(this.Get(key), args);
		}

		public string? this[string key]
		{
			get
			{
				return this.Get(key);
			}
		}

		/// <summary>
		/// ko maps to Korean. zh-HK, zh-MO and names starting with zh-TW map to Traditional
		/// Chinese. Everything else, including other Chinese cultures, maps to English.
		/// </summary>
		public static Language GetLanguage()
		{
			CultureInfo cultureInfo = CultureInfo.CurrentUICulture;
			if (cultureInfo.TwoLetterISOLanguageName == "ko")
				return Language.Korean;
			if (cultureInfo.Name == "zh-HK" || cultureInfo.Name == "zh-MO" || cultureInfo.Name.IndexOf("zh-TW", StringComparison.Ordinal) == 0)
				return Language.TraditionalChinese;

			return Language.English;
		}
	}
}
