using System.IO;
using Launcher.Setup;

namespace Launcher.Diagnostics;

/// <summary>
/// Writes timestamped lines into one file a run under the user's local application data folder
/// (the launcher itself runs from Program Files), keeping the newest MaximumLogFileCount files. It
/// reads no Arguments, whose own constructor logs.
/// </summary>
public static class Q5Log
{
  private static readonly object SyncLock = new object();
  private static readonly StreamWriter? Writer = Open();

  private static StreamWriter? Open()
  {
    try
    {
      var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), InstallConstants.CurrentDirectoryName, "Logs");
      Directory.CreateDirectory(folder);

      // File names start with the time, so name order is age order.
      foreach (var oldFile in new DirectoryInfo(folder).GetFiles("*.log").OrderByDescending(file => file.Name).Skip(BuildConstant.MaximumLogFileCount - 1))
        oldFile.Delete();

      var path = Path.Combine(folder, $"{DateTime.Now:yyyyMMdd-HHmmss}-{Environment.ProcessId}.log");
      return new StreamWriter(new FileStream(path, FileMode.Append, FileAccess.Write, FileShare.ReadWrite)) { AutoFlush = true };
    }
    catch (Exception)
    {
      // Without a writable log folder the launcher runs on unlogged.
      return null;
    }
  }

  public static void Write(LogType type, string message)
  {
    lock (SyncLock)
      Writer?.WriteLine($"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{type}] {message}");
  }

  public static void WriteFormat(LogType type, string format, params object[] args)
  {
    Write(type, string.Format(format, args));
  }
}
