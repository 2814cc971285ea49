/*
 * A singleton that tracks whether the client is installed and raises property-change
 * notifications, so bound views can follow its status, progress and detail text. Refresh reads the
 * stored install info and compares its version with the manifest's Windows version. Install runs
 * download, unpack and registration in this process when it is already elevated. Otherwise it
 * starts an elevated copy of this executable and relays that process's progress messages. Progress
 * runs 0–0.5 for the download and 0.5–1 for extraction, and each step also goes to _commClient
 * when one is set. Removal deletes the install folder, the asset and log folders, any temporary
 * install path and the stored info.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using Launcher.Diagnostics;
using Launcher.Exceptions;
using Launcher.Manifests;
using Launcher.Tables;
using Launcher.Utils;

namespace Launcher.Setup {

    public sealed class SetupController : INotifyPropertyChanged {

        /// <summary>
        /// The one shared instance, so every view and caller sees the same status and progress.
        /// </summary>
        public static SetupController Instance { get; } = new();

        private string _setupDetails = string.Empty;

        /// <summary>
        /// This stays null until Refresh assigns it, and SetupLocation reads it. So Refresh must
        /// run before SetupLocation is read or an install starts.
        /// </summary>
        private UninstallInfo _uninstallInfo = null!;
        private SetupStatus _setupStatus;
        private double _setupProgress;
        private bool _marqueeProgressBar;

        /// <summary>
        /// When set, every progress step is also sent through SetProgress. When null, each ?. call
        /// does nothing, so the in-process path works without it.
        /// </summary>
        private SetupCommunicatorClient? _commClient;

        #region Properties

        /// <summary>
        /// Replacing the info object can change every bound value, so the setter raises a change
        /// for all dependent properties, not just this one.
        /// </summary>
        public UninstallInfo UninstallInfo {
            get => _uninstallInfo;
            private set {
                _uninstallInfo = value;
                OnPropertyChanged(nameof(UninstallInfo));
                OnPropertyChanged(nameof(Self));
                OnPropertyChanged(nameof(SetupStatus));
                OnPropertyChanged(nameof(SetupLocation));
                OnPropertyChanged(nameof(SetupProgress));
                OnPropertyChanged(nameof(SetupDetails));
                OnPropertyChanged(nameof(MarqueeProgressBar));
            }
        }

        public SetupStatus SetupStatus {
            get => _setupStatus;
            private set {
                _setupStatus = value;
                OnPropertyChanged(nameof(SetupStatus));
                OnPropertyChanged(nameof(Self));
            }
        }

        /// <summary>
        /// The setter writes into the current info object without saving it. A later Refresh
        /// replaces that object and drops an unsaved location.
        /// </summary>
        public string SetupLocation {
            get => _uninstallInfo.InstallLocation;
            set {
                _uninstallInfo.InstallLocation = value;
                OnPropertyChanged(nameof(SetupLocation));
                OnPropertyChanged(nameof(Self));
            }
        }

        public double SetupProgress {
            get => _setupProgress;
            private set {
                _setupProgress = value;
                OnPropertyChanged(nameof(SetupProgress));
                OnPropertyChanged(nameof(Self));
            }
        }

        public string SetupDetails {
            get => _setupDetails;
            private set {
                _setupDetails = value;
                OnPropertyChanged(nameof(SetupDetails));
                OnPropertyChanged(nameof(Self));
            }
        }

        public bool MarqueeProgressBar {
            get => _marqueeProgressBar;
            private set {
                _marqueeProgressBar = value;
                OnPropertyChanged(nameof(MarqueeProgressBar));
                OnPropertyChanged(nameof(Self));
            }
        }

        /// <summary>
        /// Each setter also raises a change for Self. A binding to the whole controller then
        /// re-evaluates whenever any single value changes.
        /// </summary>
        public SetupController Self => this;

        public SetupCommunicatorClient? CommunicationClient {
            get => _commClient;
            set => _commClient = value;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Status becomes Complete when install info exists and NotInstalled otherwise. It is
        /// raised to UpdateAvailable only when the manifest is loaded and its Windows version is
        /// higher. For example, installed 1.2.0 and manifest 1.3.0 gives UpdateAvailable, and a
        /// null manifest skips the check.
        /// </summary>
        public void Refresh() {
            UninstallInfo = UninstallInfo.GetInstallerInfo();
            SetupStatus = UninstallInfo.IsNotInstalled ? SetupStatus.NotInstalled : SetupStatus.Complete;

            VersionsManifest versionsManifest = ManifestClient.Manifest;
            if (!UninstallInfo.IsNotInstalled && versionsManifest != null && versionsManifest.Windows.Version > _uninstallInfo.Version) {
                Q5Log.Write(LogType.Info, "Install Status is Update available.");
                SetupStatus = SetupStatus.UpdateAvailable;
            }
        }

        /// <summary>
        /// The refresh itself runs synchronously, and the returned task is already complete.
        /// </summary>
        public async Task RefreshAsync() {
            Refresh();
            await Task.CompletedTask;
        }

        /// <summary>
        /// A caller that caught PathContainsNonAsciiException can call again with true to skip the
        /// check. Progress and details are reset before either path runs.
        /// </summary>
        public async Task InstallClientAsync(bool ignoreCheckPathContainsNonAscii = false) {
            if (!ignoreCheckPathContainsNonAscii && FileUtils.CheckInstallPathContainsNonAscii(SetupLocation)) throw new PathContainsNonAsciiException();

            SetupProgress = 0;
            SetupDetails = string.Empty;
            SetupStatus = SetupStatus.Downloading;

            // When already elevated, work runs here directly. Otherwise an elevated copy of this
            // executable gets the install arguments and the chosen path, and reports back through
            // the communicator server.
            if (PrivilegeUtils.IsAdministratorExecutionLevel) {
                await InternalInstallClientAsync();
            } else {
                using SetupCommunicatorServer commServer = new();
                using Process adminProcess = new ProcessExecutor(Environment.ProcessPath!, new Arguments {
                    AdminWorkMode = true,
                    WorkMode = "install",
                    InstallPath = SetupLocation
                }.ArgumentStrings.ToArray()).SetShellExecute(true).SetVerbRunAs(true).Start();

                // The loop polls every 100 ms until the elevated process connects or exits. This
                // covers the case where elevation is declined or the process dies early.
                await commServer.ConnectAsync();
                while (!commServer.IsReady && !adminProcess.HasExited) {
                    Q5Log.Write(LogType.Info, "Waiting for Administrator Mode Process connection...");
                    await Task.Delay(TimeSpan.FromSeconds(0.1));
                }

                // An elevated process that exited before connecting is treated as failure. Status
                // is reset and the method returns without throwing.
                if (adminProcess.HasExited) {
                    SetupStatus = SetupStatus.Failed;
                    SetupProgress = 0;
                    SetupDetails = string.Empty;
                    return;
                }

                // A null message ends the stream. An Exception sent by the elevated process is
                // rethrown here so the caller sees it. A tuple mirrors that process's status,
                // progress and details.
                while (true) {
                    object? message = await commServer.ReadAsync();
                    if (message == null) break;
                    if (message is Exception e) throw e;
                    if (message is Tuple<SetupStatus, double, string> progress) {
                        SetupStatus = progress.Item1;
                        SetupProgress = progress.Item2;
                        SetupDetails = progress.Item3;
                    }
                }
                // The elevated process wrote the install info, so it is re-read here to update
                // UninstallInfo and the status.
                await RefreshAsync();
            }
        }

        private async Task InternalInstallClientAsync() {
            Q5Log.Write(LogType.Error, "Install Client Progress is Initializing...");
            SetupProgress = 0;
            SetupDetails = string.Empty;
            _commClient?.SetProgress(SetupStatus, SetupProgress, SetupDetails);

            // The target path is saved before anything is written. If install is interrupted,
            // RemoveClientAsync can still find and delete a partial install.
            UninstallInfo.SetTemporaryClientInstallPath(SetupLocation);
            Q5Log.WriteFormat(LogType.Info, "Temporary Client Install Path is saved: {0}", SetupLocation);

            Q5Log.Write(LogType.Info, "Downloading Client Package...");
            string downloadedPath;
            try {
                downloadedPath = await DownloadClientPackageAsync();
            } catch {
                SetupStatus = SetupStatus.Failed;
                throw;
            }
            _commClient?.SetProgress(SetupStatus, SetupProgress, SetupDetails);
            Q5Log.Write(LogType.Info, "Client Package is downloaded");

            // The download fills the first half of the bar, so extraction starts at 0.5. Marquee
            // mode is switched off in case the download length was unknown.
            SetupProgress = 0.5;
            SetupDetails = string.Empty;
            MarqueeProgressBar = false;
            _commClient?.SetProgress(SetupStatus, SetupProgress, SetupDetails);

            SetupStatus = SetupStatus.FileCopying;
            Q5Log.Write(LogType.Info, "Unpacking Client Package...");
            try {
                await UnpackClientPackageAsync(downloadedPath);
            } catch (DiskSpaceNotEnoughException) {
                SetupStatus = SetupStatus.Failed;
                throw;
            } catch (Exception ex) {
                SetupStatus = SetupStatus.Failed;
                throw new SetupFailedException(ex);
            }
            // UnpackClientPackageAsync marks a version mismatch by setting Failed and returning,
            // without throwing. So status must be checked here and again further down.
            if (SetupStatus != SetupStatus.Failed) Q5Log.Write(LogType.Info, "Successfully unpacked client package");

            // The package is deleted before the Failed check, so a rejected archive is not left in
            // the install folder.
            File.Delete(downloadedPath);
            Q5Log.WriteFormat(LogType.Info, "Downloaded client package is deleted: {0}", downloadedPath);

            SetupProgress = 1;
            SetupDetails = string.Empty;
            _commClient?.SetProgress(SetupStatus, SetupProgress, SetupDetails);

            // Install info is stored only after a successful unpack, so a failed install stays
            // registered as not installed.
            if (SetupStatus == SetupStatus.Failed) throw new SetupFailedException();

            SetupStatus = SetupStatus.Installing;
            _commClient?.SetProgress(SetupStatus, SetupProgress, SetupDetails);
            await StoreClientInstallInfoAsync();

            // The temporary path is cleared only once the install info is saved. A crash between
            // the two steps still leaves a path for cleanup.
            UninstallInfo.SetTemporaryClientInstallPath(null);
            Q5Log.Write(LogType.Info, "Temporary Client Install Path is cleared");

            Q5Log.Write(LogType.Info, "PC Client Installation complete.");

            SetupStatus = SetupStatus.Complete;
            _commClient?.SetProgress(SetupStatus, SetupProgress, SetupDetails);
        }

        /// <summary>
        /// The loop waits, yielding, while a download or file copy is in progress, so files are not
        /// deleted under an active install. It returns true on completion, and errors surface as
        /// exceptions.
        /// </summary>
        public async Task<bool> RemoveClientAsync(bool launcherUninstall = false) {
            while (SetupStatus is SetupStatus.FileCopying or SetupStatus.Downloading) await Task.Yield();

            // When status is NotInstalled, only the temporary path and the stored info are
            // removed.
            if (SetupStatus != SetupStatus.NotInstalled) {
                Q5Log.Write(LogType.Info, "PC Client is uninstalling...");
                if (Directory.Exists(SetupLocation)) {
                    await FileUtils.DeleteDirectoryAsync(SetupLocation);
                    Q5Log.WriteFormat(LogType.Info, "PC Client is uninstalled: {0}", SetupLocation);
                }

                foreach (string assetPath in FileUtils.ClientAssetPaths) {
                    Q5Log.WriteFormat(LogType.Info, "PC Client Asset Bundle is uninstalled: {0}", assetPath);
                    await FileUtils.DeleteDirectoryAsync(assetPath);
                }

                string? logPath = FileUtils.ClientLogPath;
                if (logPath != null) {
                    Q5Log.WriteFormat(LogType.Info, "PC Client Log folder is uninstalled: {0}", logPath);
                    await FileUtils.DeleteDirectoryAsync(logPath);
                }
            }

            // A leftover temporary path from an interrupted install is deleted even when no
            // install is registered.
            string? temporaryInstallPath = UninstallInfo.GetTemporaryClientInstallPath();
            if (temporaryInstallPath != null) await FileUtils.DeleteDirectoryAsync(temporaryInstallPath);

            await DeleteClientInstallInfoAsync();

            return true;
        }

        /// <summary>
        /// The package is saved inside SetupLocation, named after the last segment of the
        /// manifest's DownloadFrom value. A false result from the download marks failure, deletes
        /// any partial file, sets progress to 1 and throws SetupFailedException.
        /// </summary>
        private async Task<string> DownloadClientPackageAsync() {
            SetupStatus = SetupStatus.Downloading;
            _commClient?.SetProgress(SetupStatus, SetupProgress, SetupDetails);

            VersionsManifest versionsManifest = ManifestClient.Manifest;
            Q5Log.Write(LogType.Info, "Downloading Client Zip...");

            string downloadedPath = Path.Combine(SetupLocation, Path.GetFileName(versionsManifest.Windows.DownloadFrom));

            if (!await DownloadUtils.GetToPathAsync(versionsManifest.GenerateWindowsDownloadPath(), downloadedPath, DownloadBody, DownloadError)) {
                SetupStatus = SetupStatus.Failed;
                _commClient?.SetProgress(SetupStatus, SetupProgress, SetupDetails);

                if (File.Exists(downloadedPath)) {
                    File.Delete(downloadedPath);
                    Q5Log.WriteFormat(LogType.Info, "Downloaded file is deleted because setup failed: {0}", downloadedPath);
                }

                SetupProgress = 1;
                SetupDetails = string.Empty;

                _commClient?.SetProgress(SetupStatus, SetupProgress, SetupDetails);
                throw new SetupFailedException();
            }

            Q5Log.Write(LogType.Info, "Downloaded Client Zip");

            return downloadedPath;
        }

        private async Task UnpackClientPackageAsync(string downloadedPath) {
            Q5Log.WriteFormat(LogType.Info, "Downloaded Client ZIP Extraction Begin: {0} -> {1}", downloadedPath, SetupLocation);
            using ZipArchive archive = new(new FileStream(downloadedPath, FileMode.Open, FileAccess.Read));

            // The version file is looked up at the archive root first, then under two fixed
            // top-level folders.
            ZipArchiveEntry? versionEntry = archive.GetEntry("version.txt") ?? archive.GetEntry("DarkGamer/version.txt") ?? archive.GetEntry("DarkGamer_Alpha/version.txt");
            if (versionEntry != null) {
                await using Stream versionStream = versionEntry.Open();
                using StreamReader versionStreamReader = new(versionStream, Encoding.UTF8, true, leaveOpen: true);

                string downloadVersionString = await versionStreamReader.ReadToEndAsync();
                Version manifestVersion = ManifestClient.Manifest.Windows.Version;
                manifestVersion = new Version(manifestVersion.Major, manifestVersion.Minor, manifestVersion.Build);

                // On an unparsable or different version, nothing is extracted. Status is set to
                // Failed and the method returns, leaving the caller to notice.
                if (!Version.TryParse(downloadVersionString, out Version? downloadVersion) || manifestVersion != downloadVersion) {
                    Q5Log.WriteFormat(LogType.Error, "Downloaded Client version: {0}, Manifest Client version: {1}", downloadVersion!, ManifestClient.Manifest.Windows.Version);
                    SetupStatus = SetupStatus.Failed;
                    return;
                }
            } else {
                Q5Log.WriteFormat(LogType.Warning, "Client archive has no version file.");
            }

            // Directory entries have an empty Name. They count as done without writing anything,
            // and CreateDirectory below creates folders as needed.
            int totalEntryCount = archive.Entries.Count, copiedEntryCount = 0;
            foreach (ZipArchiveEntry entry in archive.Entries) {
                try {
                    if (entry.Name.Length == 0) {
                        copiedEntryCount++;
                        continue;
                    }
                    await using Stream entryStream = entry.Open();
                    // An entry that would resolve outside the install folder stops extraction. The
                    // caller wraps this exception in SetupFailedException.
                    string path = GetExtractionPath(entry.FullName) ?? throw new InvalidDataException($"Archive entry is outside of the install location: {entry.FullName}");
                    Q5Log.WriteFormat(LogType.Info, "Extract {0} -> {1}", entry.FullName, path);
                    Directory.CreateDirectory(Path.GetDirectoryName(path)!);
                    await using FileStream outputStream = new(path, FileMode.Create, FileAccess.Write);
                    try {
                        await entryStream.CopyToAsync(outputStream);
                        outputStream.Flush();
                        Q5Log.WriteFormat(LogType.Info, "File is extracted: {0}", path);
                    } catch (IOException) {
                        SetupStatus = SetupStatus.Failed;
                        _commClient?.SetProgress(SetupStatus, SetupProgress, SetupDetails);
                        Q5Log.WriteFormat(LogType.Error, "File extraction failed: {0}", path);
                        throw new DiskSpaceNotEnoughException(SetupLocation);
                    }
                    copiedEntryCount++;
                } finally {
                    // This runs after every entry, even on an exception, and maps extraction onto
                    // 0.5–1. For example, 50 of 200 entries gives 0.5 + 0.25 / 2 = 0.625.
                    SetupProgress = 0.5 + (double) copiedEntryCount / totalEntryCount / 2;
                    SetupDetails = $"{copiedEntryCount} / {totalEntryCount}";

                    _commClient?.SetProgress(SetupStatus, SetupProgress, SetupDetails);

                    // When status is Failed and no install is registered, every file this archive
                    // would have produced is deleted. A fresh install then leaves nothing behind,
                    // while an existing install is left untouched.
                    if (SetupStatus == SetupStatus.Failed) {
                        if (UninstallInfo.GetInstallerInfo().IsNotInstalled) {
                            foreach (ZipArchiveEntry deleteEntry in archive.Entries) {
                                string? path = GetExtractionPath(deleteEntry.FullName);
                                if (path != null && File.Exists(path)) {
                                    File.Delete(path);
                                    Q5Log.WriteFormat(LogType.Info, "File is deleted for failed to install: {0}", path);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The archive's top folder is stripped from the name, the path is resolved, and the result
        /// must lie under the install folder (case-insensitive). Otherwise null is returned. The
        /// trailing separator keeps C:\Game2\a from matching C:\Game. A name such as ..\x.dll
        /// resolves to C:\x.dll and is rejected.
        /// </summary>
        private string? GetExtractionPath(string entryName) {
            string basePath = Path.GetFullPath(SetupLocation);
            string path = Path.GetFullPath(Path.Combine(basePath, FileUtils.RemoveRootDirectory(entryName)));
            string basePrefix = Path.EndsInDirectorySeparator(basePath) ? basePath : basePath + Path.DirectorySeparatorChar;
            return path.StartsWith(basePrefix, StringComparison.OrdinalIgnoreCase) ? path : null;
        }

        /// <summary>
        /// This fills the uninstall entry from localized strings, the manifest version and the
        /// current time, then saves it. The uninstall command runs this launcher with --uninstall,
        /// with the path quoted so spaces are allowed.
        /// </summary>
        private async Task StoreClientInstallInfoAsync() {
            _uninstallInfo.DisplayName = LocalizationTable.Instance.Get("Moonlight Sculptor");
            _uninstallInfo.Publisher = LocalizationTable.Instance.Get("Publisher");

            _uninstallInfo.DisplayVersion = ManifestClient.Manifest.Windows.VersionString;
            _uninstallInfo.DisplayIcon = Path.Combine(SetupLocation, "Moonlight.exe");
            _uninstallInfo.InstallLocation = SetupLocation;
            _uninstallInfo.InstallDate = DateTime.Now;
            _uninstallInfo.NoRepair = true;
            _uninstallInfo.NoModify = true;
            _uninstallInfo.UninstallString = $"\"{GetExecutableFilePath()}\" --uninstall";

            _uninstallInfo.SaveInstallInfo();
            await Task.CompletedTask;
        }

        /// <summary>
        /// If the entry assembly's location ends in .dll, the suffix is swapped for .exe. For
        /// example, Launcher.dll becomes Launcher.exe, so the uninstall command names the runnable
        /// file.
        /// </summary>
        private string GetExecutableFilePath() {
            string path = Assembly.GetEntryAssembly()!.Location;
            return path.EndsWith(".dll") ? path[..^".dll".Length] + ".exe" : path;
        }

        private async Task DeleteClientInstallInfoAsync() {
            UninstallInfo.RemoveInstallerInfo();
            Q5Log.Write(LogType.Info, "PC Client Install Information is deleted.");
            await Task.CompletedTask;
        }

        /// <summary>
        /// A total of -1 means the length is unknown, so the bar switches to marquee and only the
        /// received size is shown. Otherwise the download fills 0–0.5. For example, 30 MB of 120 MB
        /// gives 0.125.
        /// </summary>
        private void DownloadBody(long totalLength, long downloaded) {
            if (totalLength != -1) {
                MarqueeProgressBar = false;
                SetupProgress = (double) downloaded / totalLength / 2;
                SetupDetails = FileUtils.ToSizeString(downloaded) + " / " + FileUtils.ToSizeString(totalLength);
            } else {
                MarqueeProgressBar = true;
                SetupDetails = FileUtils.ToSizeString(downloaded);
            }
        }

        /// <summary>
        /// Only disk-space errors are rethrown from this callback, after marking failure. Other
        /// exceptions return here and are left to the download helper.
        /// </summary>
        private void DownloadError(Exception ex) {
            if (ex is DiskSpaceNotEnoughException) {
                SetupStatus = SetupStatus.Failed;
                SetupProgress = 1;
                SetupDetails = string.Empty;
                throw ex;
            }
        }

        #endregion

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// CallerMemberName supplies the caller's name by default. Every call here passes an
        /// explicit name, since the setters notify several properties.
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string? propertyName = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

}
