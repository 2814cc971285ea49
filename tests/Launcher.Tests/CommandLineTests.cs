/*
 * Tests how Arguments parses launcher command lines and how ProcessExecutor starts child processes
 * and collects their output. OutputLines drains a started process's standard output and turns it
 * into lines, which the tests compare directly or parse again with Arguments. The process tests
 * run /usr/bin/printf and /bin/sh, so they need a Unix-like system.
 */
using System.Diagnostics;
using Launcher;
using Launcher.Utils;

namespace Launcher.Tests;

public class CommandLineTests
{
    private static string[] OutputLines(Process process)
    {
        // Reading to the end before WaitForExit keeps the child from blocking on a full output
        // pipe while the test waits for it to exit.
        string output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        // printf ends every argument with a newline, so RemoveEmptyEntries drops the empty piece
        // after the last one and each argument becomes one element.
        return output.Split('\n', StringSplitOptions.RemoveEmptyEntries);
    }

    [Fact]
    public void FlagsValuesAndQuotedValuesLandInTheirFieldsAndUnknownOnesAreSkipped()
    {
        // Mixes upper case, unknown flags and keys, key=value pairs and a value wrapped in double
        // quotes; the asserts expect parsing to carry on past unknown entries and the quotes to be
        // stripped.
        var arguments = new Arguments(new[] { "--uninstall", "--SILENT", "--no-such-flag", "--force-yes", "--branch=main", "--no-such=value", "--install-path=\"D:\\My Games\"" });

        Assert.True(arguments.Uninstall);
        Assert.True(arguments.Silent);
        Assert.True(arguments.ForceYes);
        Assert.Equal("main", arguments.Branch);
        Assert.Equal(@"D:\My Games", arguments.InstallPath);
    }

    [Fact]
    public void SilentAndForceYesHoldOnlyWithUninstall()
    {
        // Without --uninstall, --silent and --force-yes are expected to read false while --console
        // holds; the last assert shows --console reads false once --uninstall is present.
        var arguments = new Arguments(new[] { "--silent", "--force-yes", "--console" });
        Assert.False(arguments.Silent);
        Assert.False(arguments.ForceYes);
        Assert.True(arguments.Console);

        Assert.False(new Arguments(new[] { "--uninstall", "--console" }).Console);
    }

    [Fact]
    public void ElevatedInstallArgumentsComeBackWholeThroughAChildProcess()
    {
        var sent = new Arguments { AdminWorkMode = true, WorkMode = "install", InstallPath = "/opt/Program Files/Game" };
        // The format "%s\n" echoes each argument on its own line, so the output is exactly what
        // ArgumentStrings produced after passing through process creation; the path with spaces
        // must arrive as one argument.
        var process = new ProcessExecutor("/usr/bin/printf", new[] { "%s\\n" }.Concat(sent.ArgumentStrings).ToArray())
            .SetConnectStandardInputOutput(true)
            .Start();

        var received = new Arguments(OutputLines(process));

        Assert.True(received.AdminWorkMode);
        Assert.Equal("install", received.WorkMode);
        Assert.Equal("/opt/Program Files/Game", received.InstallPath);
    }

    [Fact]
    public async Task WaitForQuitTakesAFullStandardErrorAndTheLastLinesBeforeExit()
    {
        // Writes 5000 zero-padded 41-byte lines (about 205,000 bytes) to standard error before one
        // line to standard output, more than a pipe buffer holds, so a waiter must keep reading
        // standard error to let the script reach "done".
        const string script = "seq -f %040g 5000 >&2; echo done";
        foreach (var wait in new Func<Process, Action<string>, Action<string>, Task<int>>[]
        {
            (process, stdOut, stdErr) => Task.Run(() => process.WaitForQuit(stdOut, stdErr)),
            (process, stdOut, stdErr) => process.WaitForQuitAsync(stdOut, stdErr),
        })
        {
            var process = new ProcessExecutor("/bin/sh", "-c", script).SetConnectStandardInputOutput(true).Start();
            var stdOutLines = new List<string>();
            int stdErrLines = 0;

            var waiting = wait(process, stdOutLines.Add, _ => stdErrLines++);

            // The 30-second delay turns a hang into a failed assertion instead of a test that
            // never ends.
            Assert.Same(waiting, await Task.WhenAny(waiting, Task.Delay(TimeSpan.FromSeconds(30))));
            Assert.Equal(new[] { "done" }, stdOutLines);
            Assert.Equal(5000, stdErrLines);
        }
    }

    [Fact]
    public void CandidateIsStartedWhenTheFileIsMissingAndNoneIsAnError()
    {
        // Game.exe does not exist, so Start falls back to the candidate file name with the same
        // arguments; the argument with a space must arrive whole and the quoted one without its
        // quotes.
        var process = new ProcessExecutor("/no/such/Game.exe", "%s\\n", "two words", "\"quoted\"")
            .SetCandidateFilename("/usr/bin/printf")
            .SetConnectStandardInputOutput(true)
            .Start();

        Assert.Equal(new[] { "two words", "quoted" }, OutputLines(process));
        Assert.Throws<InvalidOperationException>(() => new ProcessExecutor("/no/such/Game.exe").Start());
    }
}
