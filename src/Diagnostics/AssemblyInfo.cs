using System.Reflection;
using Metadata = System.Reflection.AssemblyMetadataAttribute;

namespace Launcher.Diagnostics;

public static class AssemblyInfo
{
  public static Version Version { get; }
  public static string VersionString => Version.ToString(3);
  public static DateTime BuiltDate { get; }
  public static string TargetBranch { get; }
  public static bool IsJapanBuild { get; }

  static AssemblyInfo()
  {
    var assembly = Assembly.GetExecutingAssembly();
    Version = assembly.GetName().Version ?? new Version();
    var metadatas = assembly.GetCustomAttributes(typeof(Metadata), true).Select(metadata => metadata as Metadata)
      .ToArray();

    var buildDate = metadatas.FirstOrDefault(metadata => metadata?.Key == "BuildDate")?.Value;
    if (buildDate != null)
      BuiltDate = DateTime.TryParse(buildDate, out var buildTime)
        ? buildTime
        : DateTime.MinValue;
    else
      BuiltDate = DateTime.MinValue;

    TargetBranch = metadatas.FirstOrDefault(metadata => metadata?.Key == "TargetBranch")?.Value ?? string.Empty;

    IsJapanBuild = bool.TryParse(metadatas.FirstOrDefault(metadata => metadata?.Key == "IsJapanBuild")?.Value, out var isJapanBuild) && isJapanBuild;
  }
}
