/*
 * Fetches the versions manifest into a shared static property and reports the outcome as a
 * ManifestClientResult instead of throwing. Both refresh methods follow the same path: download,
 * store, raise Refreshed, and on an exception raise RefreshFailed and return a result whose error
 * code comes from the exception type. If the download itself throws, Manifest keeps its previous
 * value.
 */
using System.Net;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using Launcher.Diagnostics;
using Launcher.Publisher;
using Launcher.Utils;
using Version = System.Version;

namespace Launcher.Manifests;

public class ManifestClientResult
{
  public readonly ManifestClientErrorCode ErrorCode;
  public readonly Exception? RelatedException;

  public ManifestClientResult()
  {
    ErrorCode = ManifestClientErrorCode.NoError;
    RelatedException = null;
  }

  public ManifestClientResult(Exception? ex)
  {
    RelatedException = ex;

    // Only the exception's runtime type decides the code; e.g. a WebException from an unreachable
    // server becomes ManifestNotFound, and anything unlisted becomes UnknownError.
    ErrorCode = ex switch
    {
      InvalidDataContractException => ManifestClientErrorCode.InvalidManifest,
      WebException => ManifestClientErrorCode.ManifestNotFound,
      InvalidOperationException => ManifestClientErrorCode.UnknownError,
      _ => ManifestClientErrorCode.UnknownError,
    };
  }
}

public static class ManifestClient
{
  public static VersionsManifest? Manifest { get; private set; }

  public static async Task<ManifestClientResult> RefreshAsync()
  {
    try
    {
      // A throwaway VersionsManifest instance is made only to build the request address.
      Manifest = await DownloadUtils.GetAsObjectAsync<VersionsManifest>(new VersionsManifest().GenerateManifestDownloadPath());
      Refreshed?.Invoke(null, EventArgs.Empty);
    }
    catch (Exception ex)
    {
      RefreshFailed?.Invoke(null, EventArgs.Empty);
      return new ManifestClientResult(ex);
    }

    return new ManifestClientResult();
  }

  public static ManifestClientResult Refresh()
  {
    try
    {
      // Blocks the calling thread on the same download that RefreshAsync awaits.
      Manifest = DownloadUtils.GetAsObjectAsync<VersionsManifest>(new VersionsManifest().GenerateManifestDownloadPath()).Result;
      Refreshed?.Invoke(null, EventArgs.Empty);
    }
    catch (Exception ex)
    {
      RefreshFailed?.Invoke(null, EventArgs.Empty);
      return new ManifestClientResult(ex);
    }

    return new ManifestClientResult();
  }

  public static event EventHandler? Refreshed;
  public static event EventHandler? RefreshFailed;
}
