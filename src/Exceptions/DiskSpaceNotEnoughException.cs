/*
 * Signals insufficient free disk space; TargetPath stays null when built with no arguments.
 */
namespace Launcher.Exceptions;

[Serializable]
public class DiskSpaceNotEnoughException : Exception
{
  public string TargetPath { get; }

  public DiskSpaceNotEnoughException()
  {
  }

  public DiskSpaceNotEnoughException(string targetPath)
  {
    TargetPath = targetPath;
  }
}
