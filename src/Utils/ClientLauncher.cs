/*
 * Holds the client launch options as a single shared instance and raises PropertyChanged whenever
 * one of them is set. Initialize copies two of the options from the parsed command-line arguments.
 * LaunchAsync builds the game's executable path from the setup location and an argument string
 * from the chosen graphics backend, then starts the process through ProcessExecutor. It then waits
 * until a window from that process tree appears or the process exits.
 */
using Launcher.Diagnostics;
using Launcher.Native;
using Launcher.Setup;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;

namespace Launcher.Utils
{
    /// <summary>
    /// Every setter raises PropertyChanged, even when the new value equals the old one.
    /// </summary>
    public sealed class ClientLauncher : INotifyPropertyChanged
    {
        private bool _noLimitInstanceCount = false;
        private bool _noUncheater = false;
        private Utils.GraphicsBackend _graphicsBackend = Utils.GraphicsBackend.Default;
        private bool _noExitLauncherAfterClientLaunch = false;


        public bool NoLimitInstanceCount
        {
            get => _noLimitInstanceCount;
            set
            {
                _noLimitInstanceCount = value;
                OnPropertyChanged();
            }
        }

        public bool NoUncheater
        {
            get => _noUncheater;
            set
            {
                _noUncheater = value;
                OnPropertyChanged();
            }
        }

        public Utils.GraphicsBackend GraphicsBackend
        {
            get => _graphicsBackend;
            set
            {
                _graphicsBackend = value;
                OnPropertyChanged();
            }
        }

        public bool NoExitLauncherAfterClientLaunch
        {
            get => _noExitLauncherAfterClientLaunch;
            set
            {
                _noExitLauncherAfterClientLaunch = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The constructor is private, so this is the only instance.
        /// </summary>
        public static ClientLauncher Instance { get; } = new ClientLauncher();

        /// <summary>
        /// The string always begins with "--launch-from-launcher " and keeps a trailing space. For
        /// example, Vulkan yields "--launch-from-launcher -force-vulkan ". A value outside the
        /// named cases, such as an integer cast to the enum, throws here when LaunchAsync reads it.
        /// </summary>
        private string Arguments
        {
            get
            {
                var sb = new StringBuilder("--launch-from-launcher ");

                switch (_graphicsBackend)
                {
                    case Utils.GraphicsBackend.Direct3D11:
                        sb.Append("-force-d3d11 ");
                        // Jumping to the Default case only breaks out of the switch, so each
                        // backend adds exactly one flag.
                        goto case Utils.GraphicsBackend.Default;
                    case Utils.GraphicsBackend.Direct3D12:
                        sb.Append("-force-d3d12 ");
                        goto case Utils.GraphicsBackend.Default;
                    case Utils.GraphicsBackend.Vulkan:
                        sb.Append("-force-vulkan ");
                        goto case Utils.GraphicsBackend.Default;
                    case Utils.GraphicsBackend.OpenGL:
                        sb.Append("-force-glcore ");
                        goto case Utils.GraphicsBackend.Default;
                    case Utils.GraphicsBackend.Default:
                        break;

                    default:
                        throw new ArgumentOutOfRangeException();
                }

                return sb.ToString();
            }
        }

        private ClientLauncher()
        {
        }

        public void Initialize()
        {
            // Only these two options come from the command line. GraphicsBackend and
            // NoExitLauncherAfterClientLaunch keep whatever values they already hold.
            NoUncheater = Launcher.Arguments.Instance.NoUncheater;
            NoLimitInstanceCount = Launcher.Arguments.Instance.NoLimitInstanceCount;
        }

        public async Task LaunchAsync()
        {
            var candidate = SetupController.Instance.SetupLocation + "\\DarkGamer.exe";
            // The log line records only the primary path, while this alternate name is handed to
            // the executor as its candidate filename.
            var alpha = SetupController.Instance.SetupLocation + "\\DarkGamer_Alpha.exe";
            Q5Log.WriteFormat(LogType.Info, "Try Game Start: {0}", candidate);
            var launchProcess = (new ProcessExecutor(candidate, Arguments))
                    .SetCandidateFilename(alpha)
                    .SetShellExecute(true)
                    .SetVerbRunAs(true)
                    .SetUncheaterLoader(!NoUncheater)
                    .SetVerifyTrust(true)
                    .Start();
            // Task.Yield hands control back between checks. The method finishes once the process
            // or a descendant shows an enabled, visible main window, or once the process has exited.
            while (!launchProcess.HasExited && !IsWindowShown(launchProcess))
                await Task.Yield();
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so the setters pass no argument.
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string? propertyName = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        /// <summary>
        /// A process counts as showing a window when its main window handle is a window that is
        /// both enabled and visible. Otherwise the search descends depth-first through its child
        /// processes and returns true at the first match. A null process returns false.
        /// </summary>
        private bool IsWindowShown(Process process)
        {
            if (process == null)
                return false;
            else if (NativeInterop.IsWindow(process.MainWindowHandle) && NativeInterop.IsWindowEnabled(process.MainWindowHandle) && NativeInterop.IsWindowVisible(process.MainWindowHandle))
            {
                return true;
            }
            else
            {
                foreach (var childProc in ProcessUtils.GetChildProcesses(process))
                {
                    if (IsWindowShown(childProc)) { return true; }
                }

                return false;
            }
        }
    }
}
