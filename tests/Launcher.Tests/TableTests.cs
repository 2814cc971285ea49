/*
 * Tests the localization, family site and web URL tables, whose lookups depend on
 * CultureInfo.CurrentUICulture. WithUiCulture sets the UI culture for one read and restores the
 * previous one in finally, so a failing lookup does not leave later tests in another language.
 */
using System.Globalization;
using Launcher.Tables;

namespace Launcher.Tests;

public class TableTests
{
    private static T WithUiCulture<T>(string name, Func<T> read)
    {
        var saved = CultureInfo.CurrentUICulture;
        CultureInfo.CurrentUICulture = new CultureInfo(name);
        try
        {
            return read();
        }
        finally
        {
            CultureInfo.CurrentUICulture = saved;
        }
    }

    [Theory]
    [InlineData("ko-KR", "제거가 완료되었습니다.")]
    [InlineData("zh-TW", "移除完成。")]
    [InlineData("ja-JP", "アンインストールが完了しました。")]
    [InlineData("en-US", "Uninstall complete.")]
    [InlineData("fr-FR", "Uninstall complete.")]
    public void TextFollowsTheUiLanguage(string culture, string expected)
    {
        Assert.Equal(expected, WithUiCulture(culture, () => LocalizationTable.Instance.Get("#Message_Uninstall_Complete_Instruction")));
    }

    [Fact]
    public void MissingKeyGivesTheKeyAndFormatFillsThePlaceholder()
    {
        // An unknown key comes back as the key itself.
        Assert.Equal("#No_Such_Key", LocalizationTable.Instance.Get("#No_Such_Key"));
        Assert.Equal("Details: disk is gone", WithUiCulture("en-US", () => LocalizationTable.Instance.GetFormat("#Message_Uninstall_Failed_Content", "disk is gone")));
    }

    [Fact]
    public void CellsKeepEscapedBarsAndNewlines()
    {
        // "%bar%" becomes a literal bar and "%nl%" a newline, and only the unescaped bar splits
        // cells: "a%bar%b|c%nl%d" gives "a|b" and "c\nd".
        Assert.Equal(new[] { "a|b", "c\nd" }, LocalizationTable.SplitWords("a%bar%b|c%nl%d"));
    }

    [Fact]
    public void EveryFamilySiteOpensAUrlThatFollowsTheUiLanguage()
    {
        Assert.NotEmpty(FamilySitesTable.Instance.Values);
        foreach (var site in FamilySitesTable.Instance.Values)
        {
            // Every site's WebUrlKey must exist in WebPageUrlTable, and Url, read under each
            // culture, picks KoreaUrl for ko-KR, TaiwanUrl for zh-TW, JpUrl for ja-JP and AsiaUrl
            // for en-US.
            Assert.True(WebPageUrlTable.Instance.TryGet(site.WebUrlKey, out var row));
            Assert.Equal(row.KoreaUrl, WithUiCulture("ko-KR", () => row.Url));
            Assert.Equal(row.TaiwanUrl, WithUiCulture("zh-TW", () => row.Url));
            Assert.Equal(row.JpUrl, WithUiCulture("ja-JP", () => row.Url));
            Assert.Equal(row.AsiaUrl, WithUiCulture("en-US", () => row.Url));
        }
    }
}
