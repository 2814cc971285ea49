/*
 * Downloads the launcher update named by the manifest when the window loads, shows its progress,
 * then starts the installer and shuts the application down. A downloaded .exe is run directly.
 * Anything else is unzipped to the temp folder, and a setup or install executable inside it is
 * run. A failed download ends the application with the download-failure code, with a dialog only
 * when disk space ran out.
 */
using Launcher.Diagnostics;
using Launcher.Exceptions;
using Launcher.Manifests;
using Launcher.Native;
using Launcher.Utils;
using System;
using System.IO;
using System.Windows;

namespace Launcher
{
    /// <summary>
    /// LauncherUpdateDownloadWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class LauncherUpdateDownloadWindow : Window
    {
        public LauncherUpdateDownloadWindow()
        {
            InitializeComponent();
        }

        private async void LauncherUpdateDownloadWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            WindowExtensions.HideCloseButton(this);

            Q5Log.Write(LogType.Info, "Launcher Update downloading...");

            var manifest = ManifestClient.Manifest;

            // Without a launcher entry, the handler returns with no download and no shutdown,
            // leaving this window open.
            if (manifest?.Launcher == null)
            {
                return;
            }

            var isDiskNotEnough = false;
            // Saved under Downloading in the application directory, the folder App deletes at the
            // next startup.
            var downloadedPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
               "Downloading", Path.GetFileName(manifest.Launcher.DownloadFrom));

            if (await DownloadUtils.GetToPathAsync(manifest.GenerateLauncherDownloadPath(), downloadedPath,
                (totalLength, downloaded) =>
                {
                    // Updates are queued on the window's dispatcher, since the progress bar may
                    // only be touched from its UI thread.
                    _ = Dispatcher.BeginInvoke(() =>
                    {
                        // A total of -1 marks an unknown length and makes the bar indeterminate;
                        // otherwise 512 of 2048 bytes gives 0.25, and the double cast keeps
                        // integer division from truncating it to 0.
                        if (totalLength != -1)
                        {
                            ProgressBarDownload.IsIndeterminate = false;
                            ProgressBarDownload.Value = (double)downloaded / totalLength;
                        }
                        else
                        {
                            ProgressBarDownload.IsIndeterminate = true;
                        }
                    });
                },
                exception =>
                {
                    // Only the disk-space case is recorded, and the flag is read once the download
                    // reports failure.
                    if (exception is DiskSpaceNotEnoughException)
                    {
                        isDiskNotEnough = true;
                    }
                }) == false)
            {
                if (isDiskNotEnough)
                {
                    TaskDialogUtils.GetTaskDialog().Initialize(
                        "#Insufficient_Storage_Launcher_Update_Instruction",
                        "#Insufficient_Storage_Launcher_Update_Content",
                        TaskDialogCommonButtonFlags.OK,
                        TaskDialog.IconError).ShowDialog(this);
                }

                Application.Current.Shutdown(BuildConstant.ReturnCodeLauncherUpdateDownloadFailure);
                return;
            }

            Q5Log.Write(LogType.Info, "Launcher Update downloaded");

            if (Path.GetExtension(downloadedPath) == ".exe")
            {
                // The runas verb requests elevation, and trust verification is turned on.
                _ = new ProcessExecutor(downloadedPath).SetShellExecute(true).SetVerbRunAs(true).SetVerifyTrust(true).Start();

                Q5Log.Write(LogType.Info, "Launcher Update Setup file is started");
            }
            else
            {
                var setupPath = string.Empty;

                foreach (var fi in FileUtils.Unzip(downloadedPath, Path.GetTempPath()))
                {
                    var entryFileName = fi.Item1;

                    // The .exe test is case-sensitive, while the setup or install match is not;
                    // when several entries match, the last one wins.
                    if (entryFileName.Contains(".exe"))
                    {
                        if (entryFileName.ToLower().Contains("setup") || entryFileName.ToLower().Contains("install"))
                        {
                            setupPath = entryFileName;
                        }
                    }
                }

                if (!string.IsNullOrEmpty(setupPath))
                {
                    Q5Log.Write(LogType.Info, "Launcher Update Setup file is started");

                    _ = new ProcessExecutor(setupPath).SetShellExecute(true).SetVerbRunAs(true).SetVerifyTrust(true).Start();
                }
            }

            // Reached whether or not the archive held a setup file, so the exit code is 0 even
            // when nothing was started.
            Application.Current.Shutdown(BuildConstant.ReturnCodeOk);
        }
    }
}
