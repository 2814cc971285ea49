namespace Launcher.Diagnostics;

public enum LogType
{
  Info,
  Warning,
  Error,
  Fatal
}
