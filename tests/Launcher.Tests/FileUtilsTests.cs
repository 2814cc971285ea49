/*
 * Tests FileUtils helpers on a temporary zip archive and on plain strings. The unzip test builds a
 * two-entry archive under one top folder, extracts it and expects one tuple per file whose first
 * item is a path that can be opened; the temporary folder is deleted in finally, so a failed
 * assertion leaves nothing behind.
 */
using System.IO.Compression;
using Launcher.Utils;

namespace Launcher.Tests;

public class FileUtilsTests
{
    [Fact]
    public void UnzipGivesTheExtractedPathsAmongWhichTheSetupIsFound()
    {
        var folder = Directory.CreateTempSubdirectory("unzip").FullName;
        try
        {
            var zipPath = Path.Combine(folder, "Launcher.zip");
            using (var archive = ZipFile.Open(zipPath, ZipArchiveMode.Create))
            {
                foreach (var name in new[] { "Launcher/LauncherSetup.exe", "Launcher/readme.txt" })
                {
                    using var writer = new StreamWriter(archive.CreateEntry(name).Open());
                    // Each entry holds its own name as content, so reading a file back shows which
                    // entry it came from.
                    writer.Write(name);
                }
            }

            var extracted = FileUtils.Unzip(zipPath, Path.Combine(folder, "out")).Select(entry => entry.Item1).ToArray();

            Assert.Equal(2, extracted.Length);
            // Picks the setup as an .exe whose lowercased path contains "setup"; Assert.Single
            // fails if neither or both files match.
            var setup = Assert.Single(extracted, path => path.EndsWith(".exe") && path.ToLower().Contains("setup"));
            Assert.Equal("Launcher/LauncherSetup.exe", File.ReadAllText(setup));
            Assert.True(File.Exists(extracted.Single(path => path.EndsWith("readme.txt"))));
        }
        finally
        {
            Directory.Delete(folder, true);
        }
    }

    [Theory]
    [InlineData("Client/version.txt", "version.txt")]
    [InlineData("Client/Data/level0", "Data/level0")]
    [InlineData("version.txt", "version.txt")]
    public void RemoveRootDirectoryDropsOnlyTheTopFolder(string entryName, string expected)
    {
        // Only the text up to the first '/' goes, so "Client/Data/level0" keeps "Data/", and a
        // name with no folder comes back unchanged.
        Assert.Equal(expected, FileUtils.RemoveRootDirectory(entryName));
    }

    [Theory]
    [InlineData(@"C:\Program Files\Game", false)]
    [InlineData(@"C:\게임", true)]
    public void InstallPathCheckFindsNonAsciiCharacters(string path, bool expected)
    {
        Assert.Equal(expected, FileUtils.CheckInstallPathContainsNonAscii(path));
    }
}
