namespace Launcher.Tables
{
	public class WebPageUrlData
	{
		public readonly string Key;
		public readonly string KoreaUrl;
		public readonly string TaiwanUrl;
		public readonly string AsiaUrl;

		public WebPageUrlData(string key, string koreaUrl, string taiwanUrl, string asiaUrl)
		{
			Key = key;
			KoreaUrl = koreaUrl;
			TaiwanUrl = taiwanUrl;
			AsiaUrl = asiaUrl;
		}

		/// <summary>
		/// Chooses by UI language: Korean gives KoreaUrl, Traditional Chinese gives TaiwanUrl, and
		/// anything else gives AsiaUrl.
		/// </summary>
		public string Url => LocalizationTable.GetLanguage() switch
		{
			Language.Korean => KoreaUrl,
			Language.TraditionalChinese => TaiwanUrl,
			_ => AsiaUrl,
		};
	}

	public class WebPageUrlTable : TableBase<WebPageUrlTable, string, WebPageUrlData>
	{
		public WebPageUrlTable() : base(GetManifestStream("WebPageUrlTable.csv")) { }

		protected override (string key, WebPageUrlData val) ReadLine(string[] line)
		{
			// Columns are key, Korea URL, Taiwan URL and Asia URL. The key is also stored inside
			// the data.
			return (line[0], new WebPageUrlData(line[0], line[1], line[2], line[3]));
		}
	}
}
