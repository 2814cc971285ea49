/*
 * Loads page URLs keyed by column 0; columns 1 to 4 are the Korea, Taiwan, Asia and Japan URLs.
 */
namespace Launcher.Tables
{
    public class WebPageUrlTable : TableBase<WebPageUrlTable, string, WebPageUrlData>
    {
        public WebPageUrlTable()
            : base(GetManifestStream("WebPageUrlTable.csv"))
        {
        }

        protected override (string, WebPageUrlData) ReadLine(string[] line)
        {
            return (line[0], new WebPageUrlData(line[0], line[1], line[2], line[3], line[4]));
        }
    }
}
