/*
 * Process entry point that picks a mode from the command line before any WPF application is
 * created. Copying the device id and the admin work mode return before logging or crash reporting
 * start. Otherwise, once only one launcher instance is confirmed, the process runs an uninstall
 * view, exits for launcher uninstall, or starts the App. A second instance forwards uninstall
 * arguments over IPC to the running launcher and exits.
 */
using System;
using System.Linq;
using System.Windows;

using Launcher.CrashReporter;
using Launcher.Diagnostics;
using Launcher.Utils;

namespace Launcher
{
    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            // Copies the device identifier to the clipboard and exits, without logging or starting
            // other services.
            if (args.Contains("--copy-device-id"))
            {
                Clipboard.SetText(SecurityUtils.GetDeviceUniqueIdentifier());
                return BuildConstant.ReturnCodeOk;
            }
            else if (args.Contains("--admin-work-mode"))
            {
                AdminWorkModeView view = new AdminWorkModeView();
                // The admin view runs synchronously on this STA thread, and its result becomes the
                // process exit code.
                return view.ViewAsync(Arguments.Instance).GetAwaiter().GetResult();
            }

            Q5Log.WriteFormat(LogType.Info, "Moonlight Sculptor Launcher Starting up: {0}", string.Join(" ", args));

            if (!Arguments.Instance.DisableSentry)
            {
                CrashReporter.CrashReporter.Initialize();
            }

            ClientLauncher.Instance.Initialize();

            // A second instance may continue only for launcher uninstall. Without uninstall
            // arguments it exits with its own return code.
            if (!InstanceUtils.CheckSingleInstance() && !Arguments.Instance.LauncherUninstall)
            {
                if (!Arguments.Instance.Uninstall)
                {
                    return BuildConstant.ReturnCodeExistAnotherLauncherProcessButThisIsNoInstallMode;
                }

                Q5Log.Write(LogType.Info, "Launcher Uninstall Mode is disabled and Another Launcher instance is running.");

                try
                {
                    using (var ipc = new InterProcessCommunicationClient())
                    {
                        // Hands the arguments to the running launcher, whose MainWindow runs the
                        // uninstall. A timeout is ignored and the process still returns -1.
                        ipc.SendArgumentsAsync(args).GetAwaiter().GetResult();
                    }
                }
                catch (TimeoutException)
                {
                    // Another Launcher instance is running and another Launcher instance does not respond. ignore it.
                }

                return -1;
            }

            if (Arguments.Instance.Uninstall)
            {
                Q5Log.Write(LogType.Info, "PC Client Uninstalling progress start...");
                UninstallView view = new UninstallView();
                // A sole instance started for uninstall runs the view here and returns its result
                // without opening the main window.
                return view.ViewAsync(Arguments.Instance).GetAwaiter().GetResult();
            }

            // Launcher uninstall exits here with ReturnCodeOk and shows no UI.
            if (Arguments.Instance.LauncherUninstall)
            {
                return BuildConstant.ReturnCodeOk;
            }

            App app = new App();
            app.InitializeComponent();
            // Blocks until the application shuts down. Shutdown codes set inside the application
            // are not returned from here.
            app.Run();

            return BuildConstant.ReturnCodeOk;
        }
    }
}
