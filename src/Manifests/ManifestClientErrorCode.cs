namespace Launcher.Manifests;

public enum ManifestClientErrorCode
{
  NoError,
  InvalidManifest,
  ManifestNotFound,
  UnknownError
}
