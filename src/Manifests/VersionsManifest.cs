/*
 * Data contract for the version JSON, with one optional entry per platform keyed by short names
 * such as win and launcher. It also builds the address the manifest is requested from and resolves
 * each download location, either used as an absolute address or placed under the CDN address in a
 * per-version folder.
 */
using System.Runtime.Serialization;
using System.Text.Json.Serialization;
using Launcher.Diagnostics;
using Launcher.Publisher;
using Launcher.Utils;
using Version = System.Version;

namespace Launcher.Manifests;

[Serializable]
[DataContract]
public class VersionsPlatform
{
  [DataMember(Name = "version", IsRequired = false)]
  public string VersionString { get; private set; }

  [DataMember(Name = "hash", IsRequired = false)]
  public string Hash { get; private set; }

  [DataMember(Name = "download_from", IsRequired = false)]
  public string DownloadFrom { get; private set; }

  /// <summary>
  /// Falls back to 0.0 when the version text is missing or unparsable, e.g. "1.2.3" parses but
  /// "beta" yields 0.0.
  /// </summary>
  public Version Version => Version.TryParse(VersionString, out var version) ? version : new Version();
}

[Serializable]
[DataContract]
public class VersionsManifest
{
  private const string VersionsManifestFilename = "version.json";

  [DataMember(Name = "aos", IsRequired = false)]
  public VersionsPlatform Android { get; private set; }

  [DataMember(Name = "one", IsRequired = false)]
  public VersionsPlatform AndroidOneStore { get; private set; }

  [DataMember(Name = "ios", IsRequired = false)]
  public VersionsPlatform iOS { get; private set; }

  [DataMember(Name = "win", IsRequired = false)]
  public VersionsPlatform Windows { get; private set; }

  [DataMember(Name = "launcher", IsRequired = false)]
  public VersionsPlatform Launcher { get; private set; }

  public string GenerateManifestDownloadPath()
  {
    var launcherVersion = AssemblyInfo.Version;
    var deviceUniqueIdentifier = SecurityUtils.GetDeviceUniqueIdentifier();
    return $"{Environment.GetEnvironmentVariable("LAUNCHER_API_ADDRESS") ?? "https://api.game-portal.example"}/api/client/v1/appInfo/version?appVer={launcherVersion.Major}.{launcherVersion.Minor}.{launcherVersion.Build}&platform=launcher&deviceId={deviceUniqueIdentifier}";
  }

  /// <summary>
  /// Expects the win entry to be present; a DownloadFrom containing :// is taken as-is, otherwise
  /// version 1.4.0 and setup.exe give {CdnAddress}/WindowsClient/1.4.0/setup.exe.
  /// </summary>
  public string GenerateWindowsDownloadPath() =>
    Windows.DownloadFrom.Contains("://") ? Windows.DownloadFrom : $"{PublisherClient.CdnAddress}/WindowsClient/{Windows.VersionString}/{Windows.DownloadFrom}";

  public string GenerateLauncherDownloadPath() =>
    Launcher.DownloadFrom.Contains("://") ? Launcher.DownloadFrom : $"{PublisherClient.CdnAddress}/WindowsLauncher/{Launcher.VersionString}/{Launcher.DownloadFrom}";
}
