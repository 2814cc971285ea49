// Stand-in for the anti-cheat loader that the launcher puts in front of the game (Resources\Loader.exe):
//   Loader <game> [game arguments...]
// It starts the game and stays alive until the game exits, since ClientLauncher looks for the
// game's window among the loader's child processes, and exits with the game's exit code.
using System.Diagnostics;

if (args.Length == 0)
{
    Console.Error.WriteLine("usage: Loader <game> [arguments...]");
    return 2;
}

var startInfo = new ProcessStartInfo(args[0]);
foreach (string argument in args.Skip(1))
{
    startInfo.ArgumentList.Add(argument);
}

using Process game = Process.Start(startInfo)!;
game.WaitForExit();
return game.ExitCode;
