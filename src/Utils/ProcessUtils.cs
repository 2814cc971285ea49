/*
 * Finds, kills and waits on the installed client's processes and the bundled loader. Candidates
 * are gathered by process name and then filtered by a selector that compares each process's full
 * image path, read through native calls, against known binaries. KillProcesses repeats kill, wait
 * and rescan through GetProcesses until the rescan finds nothing, so processes that start during a
 * pass are handled too. Extension methods wait for a process while forwarding its redirected
 * output lines, and list a process's direct children from a system snapshot.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

using Launcher.Native;
using Launcher.Setup;
using Launcher.Diagnostics;

namespace Launcher.Utils
{
	public static class ProcessUtils
	{
		public static string[] MoonlightSculptorProcessNames
		{
			get
			{
				// The current process name is included so other launcher instances are found; the
				// selector then excludes this process by its id.
				return new[] { "DarkGamer", "UnityCrashHandler64", Process.GetCurrentProcess().ProcessName };
			}
		}

		public static string[] LoaderProcessNames
		{
			get
			{
				return new[] { "Loader" };
			}
		}

		public static bool MoonlightSculptorProcessSelector(Process process)
		{
			// Every .exe and .dll under the install location is listed again on each call, so each
			// checked process costs a full directory walk.
			var moonlightSculptorBinaryPaths = Directory.EnumerateFiles(SetupController.Instance.SetupLocation, "*.exe", SearchOption.AllDirectories)
				.Concat(Directory.EnumerateFiles(SetupController.Instance.SetupLocation, "*.dll", SearchOption.AllDirectories))
				.Select(Path.GetFullPath)
				.ToArray();
			string launcherExePath = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, AppDomain.CurrentDomain.FriendlyName + ".exe"));

			Q5Log.WriteFormat(LogType.Info, "Checking Process: {0}({1})", process.ProcessName, process.Id);

			var processModuleName = Path.GetFullPath(GetProcessFileName(process));

			// A process matches if its image is any client binary, or if it is the launcher
			// executable and not this process; && binds tighter than ||, so the id check applies
			// only to the launcher comparison.
			if (moonlightSculptorBinaryPaths.Any(clientBinaryPath => clientBinaryPath.Equals(processModuleName, StringComparison.OrdinalIgnoreCase)) ||
			    launcherExePath.Equals(processModuleName, StringComparison.OrdinalIgnoreCase) && process.Id != Environment.ProcessId)
			{
				Q5Log.WriteFormat(LogType.Info, "Found Process: {0}({1})", process.ProcessName, process.Id);
				return true;
			}

			return false;
		}

		public static bool LoaderProcessSelector(Process process)
		{
			// Matches only the bundled loader under Resources, comparing normalized full paths
			// case-insensitively.
			var loaderBinaryPath = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources/Loader.exe"));
			var processModuleName = Path.GetFullPath(GetProcessFileName(process));

			if (loaderBinaryPath.Equals(processModuleName, StringComparison.OrdinalIgnoreCase))
				return true;

			return false;
		}

		private static string GetProcessFileName(Process process)
		{
			// maxPath is passed by ref: going in it is the buffer capacity, and coming out it is
			// the number of characters written.
			int maxPath = 500;
			var fileNameBuilder = new StringBuilder(maxPath);
			var processHandle = NativeInterop.OpenProcess(NativeInterop.ProcessAccessFlags.QueryLimitedInformation, false, process.Id);

			// If OpenProcess fails, the query fails too and an empty string comes back.
			// Path.GetFullPath throws on an empty string, and GetProcesses catches that and skips
			// the process.
			if (!NativeInterop.QueryFullProcessImageName(processHandle, 0, fileNameBuilder, ref maxPath))
			{
				NativeInterop.CloseHandle(processHandle);
				return String.Empty;
			}

			NativeInterop.CloseHandle(processHandle);

			return fileNameBuilder.ToString();
		}

		/// <summary>
		/// Clears the buffer first, disposing what it held. Any exception from the selector, such as
		/// access denied or an exited process, silently skips that process.
		/// </summary>
		public static void GetProcesses(ICollection<Process> processesBuffer, string[] processNames, Func<Process, bool> selector)
		{
			Q5Log.Write(LogType.Info, "Getting DarkGamer PC Client and Launcher Process list.");
			foreach (var process in processesBuffer)
				process.Dispose();
			processesBuffer.Clear();

			// Each name is looked up separately and the results are flattened; a name with no
			// running process adds nothing.
			foreach (var process in processNames.Select(Process.GetProcessesByName).SelectMany(p => p))
			{
				try
				{
					if (selector.Invoke(process))
						processesBuffer.Add(process);
				}
				catch
				{
					// ignored
				}
			}
		}

		public static void KillProcesses(ICollection<Process> processes, string[] processNames, Func<Process, bool> selector)
		{
			// Each pass kills, waits, then rescans into the same collection; the loop ends only
			// when the rescan leaves it empty.
			while (processes.Count > 0)
			{
				foreach (var process in processes)
				{
					try
					{
						if (process.HasExited) continue;

						Q5Log.WriteFormat(LogType.Info, "종료할 프로세스 발견: {0}({1})", process.ProcessName, process.Id);

						// Passing true also ends the process's descendants.
						process.Kill(true);
					}
					catch (InvalidOperationException)
					{
						Q5Log.WriteFormat(LogType.Warning, "Kill: 해당 프로세스가 없음.");
					}
					catch (System.ComponentModel.Win32Exception)
					{
						Q5Log.WriteFormat(LogType.Warning, "Kill: 해당 프로세스를 종료할 수 없음: {0}({1})", process.ProcessName, process.Id);
					}
				}

				// wait exit all process
				foreach (var process in processes)
				{
					try
					{
						if (process.HasExited) continue;

						Q5Log.WriteFormat(LogType.Info, "종료 중인 프로세스가 아직 완전 종료되지 않았음: {0}({1})", process.ProcessName, process.Id);

						// WaitForExit has no timeout here, so this blocks until the process is
						// gone.
						process.WaitForExit();
					}
					catch (InvalidOperationException)
					{
						Q5Log.WriteFormat(LogType.Warning, "WaitForExit: 해당 프로세스가 없음.");
					}
					catch (SystemException)
					{
						Q5Log.WriteFormat(LogType.Warning, "WaitForExit: 해당 프로세스가 없거나 원격 컴퓨터에서 실행되고 있어 종료할 수 없음");
					}
				}

				// The rescan disposes the current Process objects and refills the collection,
				// which also picks up processes started during the pass.
				GetProcesses(processes, processNames, selector);
			}
		}

		/// <summary>
		/// Standard error is read to its end on its own task, so a child that fills it while standard
		/// output stays silent is not stalled. Each pass reads one line of standard output until the
		/// process exits, then the lines left in it are read. Empty lines are not forwarded.
		/// </summary>
		public static int WaitForQuit(this Process process, Action<string>? stdOutCallback = null, Action<string>? stdErrCallback = null)
		{
			if (process == null)
				throw new ArgumentNullException(nameof(process));

			StreamReader? stdOut = null;
			StreamReader? stdErr = null;

			// A stream that is not redirected leaves its reader null, so its loop does nothing;
			// with output not redirected, the exit loop below just polls HasExited.
			if (process.StartInfo.RedirectStandardOutput)
				stdOut = process.StandardOutput;

			if (process.StartInfo.RedirectStandardError)
				stdErr = process.StandardError;

			Task stdErrReading = Task.Run(() =>
			{
				while (stdErr?.ReadLine() is string readLineStdErr)
					if (readLineStdErr.Length > 0 && stdErrCallback != null)
						stdErrCallback(readLineStdErr);
			});

			while (!process.HasExited)
			{
				// ReadLine blocks until a line arrives or the stream ends, so with redirected
				// output each pass waits on the child.
				string? readLineStdOut = stdOut?.ReadLine();
				if (!string.IsNullOrEmpty(readLineStdOut) && stdOutCallback != null)
					stdOutCallback(readLineStdOut);
			}

			// Lines still buffered after exit are read before the streams are disposed.
			while (stdOut?.ReadLine() is string readLineStdOut)
				if (readLineStdOut.Length > 0 && stdOutCallback != null)
					stdOutCallback(readLineStdOut);
			// Waiting here ensures every error line has been forwarded before the readers are
			// disposed and the exit code is read.
			stdErrReading.Wait();

			stdErr?.Dispose();
			stdOut?.Dispose();

			return process.ExitCode;
		}

		public static async Task<int> WaitForQuitAsync(this Process process, Action<string>? stdOutCallback = null, Action<string>? stdErrCallback = null)
		{
			if (process == null)
				throw new ArgumentNullException(nameof(process));

			StreamReader? stdOut = null;
			StreamReader? stdErr = null;

			if (process.StartInfo.RedirectStandardOutput)
				stdOut = process.StandardOutput;

			if (process.StartInfo.RedirectStandardError)
				stdErr = process.StandardError;

			Task stdErrReading = Task.Run(() =>
			{
				while (stdErr?.ReadLine() is string readLineStdErr)
					if (readLineStdErr.Length > 0 && stdErrCallback != null)
						stdErrCallback(readLineStdErr);
			});

			// Works like WaitForQuit, but the blocking output loop runs on its own task, so the
			// caller's thread is free while it waits.
			await Task.Factory.StartNew(() =>
			{
				while (!process.HasExited)
				{
					string? readLineStdOut = stdOut?.ReadLine();
					if (!string.IsNullOrEmpty(readLineStdOut) && stdOutCallback != null)
						stdOutCallback(readLineStdOut);
				}

				while (stdOut?.ReadLine() is string readLineStdOut)
					if (readLineStdOut.Length > 0 && stdOutCallback != null)
						stdOutCallback(readLineStdOut);
			});
			await stdErrReading;

			stdErr?.Dispose();
			stdOut?.Dispose();

			return process.ExitCode;
		}

		public static IEnumerable<Process> GetChildProcesses(this Process process)
		{
			// As an iterator, this takes the snapshot only when enumeration starts. Only entries
			// whose parent id equals this process become Process objects, so grandchildren are not
			// listed.
			var snapshot = Native.NativeInterop.CreateToolhelp32Snapshot(Native.NativeInterop.Toolhelp32Flags.SnapProcess, 0);
			Native.NativeInterop.ProcessEntry32 processEntry32 = new Native.NativeInterop.ProcessEntry32
			{
				Size = System.Runtime.InteropServices.Marshal.SizeOf(typeof(Native.NativeInterop.ProcessEntry32))
			};

			try
			{
				if (Native.NativeInterop.Process32First(snapshot, ref processEntry32))
				{
					do
					{
						if (processEntry32.ParentProcessId == process.Id)
						{
							Process? childProcess = null;
							try
							{
								// A child that exits between the snapshot and this lookup throws
								// and is skipped.
								childProcess = Process.GetProcessById(processEntry32.ProcessId);
							}
							catch
							{
							}

							if (childProcess != null)
								yield return childProcess;
						}
					}
					while (Native.NativeInterop.Process32Next(snapshot, ref processEntry32));
				}
			}
			finally
			{
				// Runs also when the caller stops enumerating early.
				Native.NativeInterop.CloseHandle(snapshot);
			}
		}
	}
}
