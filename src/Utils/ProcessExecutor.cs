/*
 * Builds and starts a child process in two steps: chained setters record options, then a single
 * Start call acts on them. Start picks the executable, can check its signature, can wrap it in a
 * bundled loader, quotes the arguments and launches it. Shell execution and redirected standard
 * streams exclude each other, and the second of the two setters throws if both would be on. The
 * working directory is the current directory at construction, and it returns to the current
 * directory whenever null is passed.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

using Launcher.Diagnostics;

namespace Launcher.Utils
{
	public class ProcessExecutor
	{
		private readonly string _filename;
		private readonly string[] _args;

		private string _workingDirectory;
		private string? _candidateFilename;

		private bool _verbRunAs;
		private bool _verbOpen;

		private bool _shellExecute;
		private bool _connStandardInOut;
		private bool _uncheaterLoader;
		private bool _verifyTrust;

		public ProcessExecutor(string? filename = null, params string[] args)
		{
			if (string.IsNullOrEmpty(filename))
			{
				// With no filename, the target is the app's own executable, built from the base
				// directory and the domain's friendly name plus ".exe".
				filename = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, AppDomain.CurrentDomain.FriendlyName + ".exe");
			}

			this._filename = filename;
			this._args = args;
			this._workingDirectory = System.Environment.CurrentDirectory;
		}

		public ProcessExecutor SetWorkingDirectory(string? workingDirectory)
		{
			this._workingDirectory = workingDirectory ?? System.Environment.CurrentDirectory;
			return this;
		}

		public ProcessExecutor SetVerbRunAs(bool verbRunAs = false)
		{
			this._verbRunAs = verbRunAs;
			return this;
		}

		public ProcessExecutor SetVerbOpen(bool verbOpen = false)
		{
			this._verbOpen = verbOpen;
			return this;
		}

		public ProcessExecutor SetShellExecute(bool shellExecute = false)
		{
			if (this._connStandardInOut && shellExecute)
				throw new ArgumentException("표준 입출력 스트림을 연결했을 때는 Shell Execute 방식으로 실행할 수 없습니다");

			this._shellExecute = shellExecute;
			return this;
		}

		public ProcessExecutor SetConnectStandardInputOutput(bool connStandardInOut = false)
		{
			if (this._shellExecute && connStandardInOut)
				throw new ArgumentException("Shell Execute 방식으로 실행할 때는 표준 입출력 스트림을 연결할 수 없습니다");

			this._connStandardInOut = connStandardInOut;
			return this;
		}

		public ProcessExecutor SetCandidateFilename(string? candidateFilename)
		{
			this._candidateFilename = candidateFilename;
			return this;
		}

		public ProcessExecutor SetUncheaterLoader(bool on)
		{
			this._uncheaterLoader = on;
			return this;
		}

		public ProcessExecutor SetVerifyTrust(bool on)
		{
			this._verifyTrust = on;
			return this;
		}

		public Process Start()
		{
			bool isUrl = this._filename.StartsWith("http://") || this._filename.StartsWith("https://");
			// A URL or an existing file is used as given; otherwise the candidate filename is the
			// fallback, and if that is null Start throws.
			string? executableFilename = File.Exists(this._filename) || isUrl ? this._filename : this._candidateFilename;

			if (executableFilename == null)
				throw new InvalidOperationException("Process path is null");

			// URLs skip the signature check. Local files are checked only when verify trust is on,
			// and a failing check falls through to the throw at the end.
			if (isUrl || !this._verifyTrust || SecurityUtils.IsVerifyTrust(executableFilename))
			{
				string[] args = this._args;
				if (this._uncheaterLoader)
				{
					// The loader receives the real target as its first argument, ahead of the
					// original arguments; e.g. target game.exe with args -a runs Loader.exe
					// "game.exe" "-a". The loader itself must then pass the same trust check.
					args = this._args.Prepend(executableFilename).ToArray();
					executableFilename = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources\\Loader.exe");

					if (!isUrl && this._verifyTrust && !SecurityUtils.IsVerifyTrust(executableFilename))
						throw new FileFormatException("Executable file cannot trust.");
				}

				string? commandline = (args.Length == 0) ? string.Empty : string.Join(" ", args.Select(arg =>
				{
					// Each argument is trimmed and wrapped in quotes unless it already starts and
					// ends with one; e.g. -v becomes "-v" while "C:\a b" is kept as it is. An
					// empty argument list gives an empty command line.
					return (arg.StartsWith("\"") && arg.EndsWith("\"")) ? arg.Trim() : "\"" + arg.Trim() + "\"";
				}).ToArray());
				
				var psInfo = new ProcessStartInfo(executableFilename, commandline)
				{
					WorkingDirectory = this._workingDirectory,
					UseShellExecute = _shellExecute
				};

				// When both verbs are set, runas wins over open.
				if (this._verbRunAs)
				{
					psInfo.Verb = "runas";
				}
				else if (this._verbOpen)
				{
					psInfo.Verb = "open";
				}

				psInfo.RedirectStandardInput = this._connStandardInOut;
				psInfo.RedirectStandardOutput = this._connStandardInOut;
				psInfo.RedirectStandardError = this._connStandardInOut;

				// The log shows the arguments as passed in, without the target that the loader
				// mode puts first.
				Q5Log.WriteFormat(LogType.Info, "Process Start: {0} {1}, Working Directory: {2}, Use Shell Execute: {3}, Verb: {4},  Redirect StdIO: {5}", executableFilename, string.Join(" ", this._args), this._workingDirectory, this._shellExecute, psInfo.Verb, this._connStandardInOut);

				return Process.Start(psInfo);
			}

			throw new FileFormatException("Executable file cannot trust.");
		}
	}
}
