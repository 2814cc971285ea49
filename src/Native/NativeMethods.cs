namespace Launcher.Native;

public static class NativeMethods
{
  /// <summary>
  /// The user cancelled the operation, e.g. the elevation prompt of a runas start.
  /// </summary>
  public const int ERROR_CANCELLED = 1223;
}
