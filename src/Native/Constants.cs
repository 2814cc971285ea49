namespace Launcher.Native;

public static class Constants
{
  public const int GWL_STYLE = -16;

  public const int WS_SYSMENU = 0x00080000;
}
