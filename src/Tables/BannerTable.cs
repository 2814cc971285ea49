/*
 * Loads banner rows from the LauncherBannerTable.csv stream into a table of BannerDesc keyed by
 * index, and exposes the banners to show right now. ReadLine turns each row into an index plus
 * image, link, text, tooltip, optional start and end times, and a lowercased country code.
 * BannerImages is empty while the publisher status is None; otherwise it keeps rows matching the
 * machine's geo country and the current server time. When publisher initialization finishes, a
 * PropertyChanged for BannerImages makes bindings read it again.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using Launcher.Publisher;
using Launcher.Utils;

namespace Launcher.Tables;

[Serializable]
public class BannerTable : TableBase<BannerTable, int, BannerDesc>, INotifyPropertyChanged
{
    public BannerTable()
        : base(GetManifestStream("LauncherBannerTable.csv"))
    {
        PublisherClient.InitializeDone += (_, _) =>
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(BannerImages)));
        };
    }

    protected override (int, BannerDesc) ReadLine(string[] line)
    {
        if (string.IsNullOrEmpty(line[0]))
        {
            // A row with an empty first column yields a default key and description.
            return (default, default);
        }

        var index = int.Parse(line[0]);
        var data = new BannerDesc
        {
            Image = line[1],
            Url = line[2],
            Text = line[3],
            Tooltip = line[4],
            IsoCountryCode = line[7].ToLower(),
        };

        if (!string.IsNullOrEmpty(line[5]) && !DateTime.TryParse(line[5], out data.StartTime))
        {
            data.StartTime = DateTime.MinValue;
        }

        // A failed TryParse writes MinValue, so this reset is needed; without it the banner would
        // never be shown.
        if (!string.IsNullOrEmpty(line[6]) && !DateTime.TryParse(line[6], out data.EndTime))
        {
            data.EndTime = DateTime.MaxValue;
        }

        return (index, data);
    }

    /// <summary>
    /// Each read filters again, so results follow the current server time.
    /// </summary>
    public IEnumerable<BannerDesc> BannerImages =>
        PublisherClient.Status == PublisherState.None 
            ? Array.Empty<BannerDesc>()
            : Values
                .Where(IsIsoCountryCodeForThisMachine)
                .Where(IsTimeForNow)
                .ToImmutableArray();

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// 국가 코드가 다른 이미지는 거르기
    /// </summary>
    private bool IsIsoCountryCodeForThisMachine(BannerDesc bannerDesc)
    {
        if (string.IsNullOrEmpty(bannerDesc.IsoCountryCode))
        {
            // An empty country code shows the banner in every country.
            return true;
        }

        return Condition.IsConditionGood(bannerDesc.IsoCountryCode.ToLower(), PublisherClient.GeoCountryCode.ToLower());
    }

    private bool IsTimeForNow(BannerDesc bannerDesc)
    {
        // Times are checked against server time plus nine hours, with both bounds inclusive:
        // server 03:00 is compared as 12:00.
        var serverTime = PublisherClient.CurrentServerTime.AddHours(9.0);
        return bannerDesc.StartTime <= serverTime && serverTime <= bannerDesc.EndTime;
    }
}
