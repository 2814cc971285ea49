/*
 * Runs PublisherClient, ManifestClient and DownloadUtils against a local PublisherServer that
 * serves files from a temporary folder. Serve starts the server and points LAUNCHER_API_ADDRESS at
 * it; Dispose clears that variable and deletes the folder, so each test starts with no address
 * set. Tests that read a manifest or package write version.json or package files into the folder
 * before starting the server. The update-check test initializes PublisherClient first, and its
 * Windows download path begins with the CDN address initialization reported.
 */
using System.Security.Cryptography;
using Launcher.Exceptions;
using Launcher.Manifests;
using Launcher.Publisher;
using Launcher.Tables;
using Launcher.Utils;
using Stubs;

namespace Launcher.Tests;

/// <summary>
/// Against the stand-in server in stubs/, on a folder each test prepares. One class, so the
/// publisher client's and the manifest's static state is used by one test at a time.
/// </summary>
public sealed class PublisherTests : IDisposable
{
    /// <summary>
    /// Prefix of the image URIs that GradeMarkTable lists; each test appends the file name it
    /// expects for the server's country.
    /// </summary>
    private const string GradeMarkUri = "pack://application:,,,/Launcher;component/Resources/";

    private readonly string _folder = Directory.CreateTempSubdirectory("publisher").FullName;

    public void Dispose()
    {
        // Clearing the address keeps this test's server from being used by the next test.
        Environment.SetEnvironmentVariable("LAUNCHER_API_ADDRESS", null);
        Directory.Delete(_folder, true);
    }

    private PublisherServer Serve(bool maintenance = false, string country = "kr", TimeProvider? clock = null)
    {
        var server = new PublisherServer(_folder, maintenance: maintenance, country: country, clock: clock);
        Environment.SetEnvironmentVariable("LAUNCHER_API_ADDRESS", server.Address);
        return server;
    }

    /// <summary>
    /// Reports the system time moved by a fixed shift, so a server using it gives a time that can
    /// be told apart from the local clock.
    /// </summary>
    private sealed class ShiftedClock(TimeSpan shift) : TimeProvider
    {
        public override DateTimeOffset GetUtcNow() => base.GetUtcNow() + shift;
    }

    [Fact]
    public async Task StartTakesTheServersAddressCountryAndTime()
    {
        // With a three-hour shift, server time minus local UTC should be about 180 minutes; the
        // 179 to 181 minute range leaves room for the request's own duration.
        using var server = Serve(clock: new ShiftedClock(TimeSpan.FromHours(3)));

        Assert.True(await PublisherClient.InitializeAsync());

        Assert.Equal(ClientInitializeStatus.Initialized, PublisherClient.Status);
        Assert.Equal("kr", PublisherClient.GeoCountryCode);
        Assert.Equal(server.Address + "/cdn", PublisherClient.CdnAddress);
        Assert.False(PublisherClient.IsMaintenance);
        Assert.InRange(PublisherClient.CurrentServerTime - DateTime.UtcNow, TimeSpan.FromMinutes(179), TimeSpan.FromMinutes(181));
        Assert.Equal(new[] { GradeMarkUri + "GradeMark_KR.png" }, GradeMarkTable.Instance.GradeMarkImages);
    }

    [Fact]
    public async Task MaintenanceIsReportedAndAnUnlistedCountryGetsTheDefaultGradeMark()
    {
        // For country JP the expected grade mark is GradeMark_All rather than a country image.
        using var server = Serve(maintenance: true, country: "JP");

        Assert.True(await PublisherClient.InitializeAsync());

        Assert.True(PublisherClient.IsMaintenance);
        Assert.Equal(new[] { GradeMarkUri + "GradeMark_All.png" }, GradeMarkTable.Instance.GradeMarkImages);
    }

    [Fact]
    public async Task StartFailsWithNoServer()
    {
        // Disposing the server at once leaves the address pointing where nothing answers, so
        // initialization returns false instead of throwing.
        Serve().Dispose();

        Assert.False(await PublisherClient.InitializeAsync());
    }

    [Fact]
    public async Task UpdateCheckReadsTheVersionsAndTheirDownloadPaths()
    {
        // The win entry names only a file, which is joined as CDN address, WindowsClient, version
        // and file name, so Client.zip at 1.2.0 becomes
        // address/cdn/WindowsClient/1.2.0/Client.zip; the launcher entry is a full URL used as is.
        File.WriteAllText(Path.Combine(_folder, "version.json"), """
            {"win": {"version": "1.2.0", "download_from": "Client.zip"},
             "launcher": {"version": "2.0.1", "download_from": "https://downloads.example.com/LauncherSetup.exe"}}
            """);
        using var server = Serve();
        Assert.True(await PublisherClient.InitializeAsync());

        var result = await ManifestClient.RefreshAsync();

        Assert.Equal(ManifestClientErrorCode.NoError, result.ErrorCode);
        var manifest = ManifestClient.Manifest!;
        Assert.Equal(new Version(1, 2, 0), manifest.Windows.Version);
        Assert.Equal(new Version(2, 0, 1), manifest.Launcher.Version);
        Assert.Equal(server.Address + "/cdn/WindowsClient/1.2.0/Client.zip", manifest.GenerateWindowsDownloadPath());
        Assert.Equal("https://downloads.example.com/LauncherSetup.exe", manifest.GenerateLauncherDownloadPath());
    }

    [Theory]
    [InlineData(null, ManifestClientErrorCode.ManifestNotFound)]
    [InlineData("<html>maintenance</html>", ManifestClientErrorCode.InvalidManifest)]
    public async Task UpdateCheckReportsAMissingOrBrokenManifest(string? body, ManifestClientErrorCode expected)
    {
        // A null body leaves the folder without version.json; the HTML body is served but is not
        // valid JSON.
        if (body != null)
        {
            File.WriteAllText(Path.Combine(_folder, "version.json"), body);
        }

        using var server = Serve();

        var result = await ManifestClient.RefreshAsync();

        Assert.Equal(expected, result.ErrorCode);
        // Either way the error result carries the exception behind it.
        Assert.NotNull(result.RelatedException);
    }

    [Fact]
    public async Task UpdateCheckAgainstAnAddressWithoutItsSchemeIsAnError()
    {
        // An address with no scheme; the InvalidOperationException is expected inside the result,
        // not thrown.
        Environment.SetEnvironmentVariable("LAUNCHER_API_ADDRESS", "localhost");

        var result = await ManifestClient.RefreshAsync();

        Assert.Equal(ManifestClientErrorCode.UnknownError, result.ErrorCode);
        Assert.IsType<InvalidOperationException>(result.RelatedException);
    }

    [Fact]
    public async Task PackageArrivesWholeAndProgressReachesItsLength()
    {
        // Random bytes make any lost or misplaced chunk show up in the byte comparison.
        var package = RandomNumberGenerator.GetBytes(300_000);
        Directory.CreateDirectory(Path.Combine(_folder, "WindowsClient", "1.2.0"));
        File.WriteAllBytes(Path.Combine(_folder, "WindowsClient", "1.2.0", "Client.zip"), package);
        using var server = Serve();
        // The Downloading subfolder does not exist yet, so a passing test shows GetToPathAsync
        // creates it.
        var target = Path.Combine(_folder, "Downloading", "Client.zip");
        (long Total, long Downloaded) last = default;

        // Progress reports (total, downloaded) and only the last pair is kept; the error callback
        // rethrows so any failure fails the test.
        Assert.True(await DownloadUtils.GetToPathAsync(server.Address + "/cdn/WindowsClient/1.2.0/Client.zip", target,
            (total, downloaded) => last = (total, downloaded), exception => throw exception));

        Assert.Equal(package, File.ReadAllBytes(target));
        // At the end both total and downloaded equal 300,000.
        Assert.Equal((package.LongLength, package.LongLength), last);
    }

    [Fact]
    public async Task MissingPackageIsReportedAndAnErrorThatTheCallbackThrowsGoesOn()
    {
        using var server = Serve();
        var url = server.Address + "/cdn/WindowsClient/9.9.9/Client.zip";
        var target = Path.Combine(_folder, "Client.zip");
        Exception? reported = null;

        // Nothing is served for 9.9.9, so GetToPathAsync returns false and hands an
        // HttpRequestException to the callback.
        Assert.False(await DownloadUtils.GetToPathAsync(url, target, (_, _) => { }, exception => reported = exception));
        Assert.IsType<System.Net.Http.HttpRequestException>(reported);

        // An exception thrown by the error callback propagates out of GetToPathAsync instead of
        // being swallowed.
        await Assert.ThrowsAsync<DiskSpaceNotEnoughException>(() =>
            DownloadUtils.GetToPathAsync(url, target, (_, _) => { }, _ => throw new DiskSpaceNotEnoughException(target)));
    }
}
