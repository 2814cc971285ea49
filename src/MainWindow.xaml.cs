/*
 * Main launcher window that installs, updates and launches the game client through
 * SetupController, and reacts to manifest and launcher-version checks. On first render it checks
 * SecurityUtils.IsVerifyTrustSelf, initializes the publisher client and runs CheckForUpdates. It
 * then starts the periodic update timer, enables the content, and subscribes to IPC messages so
 * that a second launcher process can ask this one to uninstall. Both the action button's label and
 * its click behaviour follow SetupController.SetupStatus, and each install, update or uninstall
 * path ends with CheckForUpdates. Maintenance, an unreachable server, manifest errors and a
 * declined launcher update each show a dialog and shut down with their own return code.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;

using Launcher.CrashReporter;
using Launcher.Diagnostics;
using Launcher.Exceptions;
using Launcher.Manifests;
using Launcher.Native;
using Launcher.Publisher;
using Launcher.Setup;
using Launcher.Tables;
using Launcher.Utils;

namespace Launcher
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Design size of the content in device-independent pixels. WindowResizeToScreenFit keeps
        /// the 960:562 aspect ratio when it shrinks the grid to fit a smaller screen.
        /// </summary>
        public const double BackgroundWidth = 960.0;
        public const double BackgroundHeight = 562.0;

        /// <summary>
        /// Set on the first OnContentRendered call, so the startup sequence runs once even if the
        /// content is rendered again.
        /// </summary>
        private bool _shown;
        /// <summary>
        /// Bound to this window's Dispatcher, so ticks run on the UI thread. It starts only after
        /// the first update check finishes and stops when the window closes.
        /// </summary>
        private readonly System.Windows.Threading.DispatcherTimer _updateCheckingPeriodTimer;
        /// <summary>
        /// Created in the constructor, but its Received handler is attached only at the end of
        /// OnContentRendered. Messages are therefore handled only after startup checks pass, and
        /// the server is disposed when the window closes.
        /// </summary>
        private readonly InterProcessCommunicationServer _ipcServer;

        /// <summary>
        /// Pack URI of the background picked from the current language. Korean and Traditional
        /// Chinese have their own images, and any other language falls back to the English one.
        /// </summary>
        public string BackgroundImage
        {
            get
            {
                switch (LocalizationTable.GetLanguage())
                {
                    case Tables.Language.Korean:
                        return "pack://application:,,,/Launcher;component/Resources/Bg.png";
                    case Tables.Language.TraditionalChinese:
                        return "pack://application:,,,/Launcher;component/Resources/Bg_tw.png";
                    default:
                        return "pack://application:,,,/Launcher;component/Resources/Bg_en.png";
                }
            }
        }

        /// <summary>
        /// Bound list of family-site entries. FamilySites_Click resolves the WebUrlKey of each
        /// entry to a URL.
        /// </summary>
        public IEnumerable<FamilySitesDesc> FamilySites => FamilySitesTable.Instance.Values;

        public GradeMarkTable GradeMark => GradeMarkTable.Instance;

        public SetupController Setup => SetupController.Instance;

        /// <summary>
        /// Always Hidden, so elements bound to it stay invisible.
        /// </summary>
        public Visibility DevModeVisibility
        {
            get
            {
                return Visibility.Hidden;
            }
        }

        public MainWindow()
        {
            InitializeComponent();

            Version displayVersion = AssemblyInfo.Version;
            VersionTextBlock.Text += $"{displayVersion.Major}.{displayVersion.Minor}.{displayVersion.Build}";

            // Created stopped. The interval comes from BuildConstant, and each tick calls
            // UpdateCheckingPeriodTimer_Tick.
            _updateCheckingPeriodTimer = new System.Windows.Threading.DispatcherTimer(BuildConstant.UpdateCheckingPeriodTimerTicks, System.Windows.Threading.DispatcherPriority.Normal, UpdateCheckingPeriodTimer_Tick, Dispatcher);

            _ipcServer = new InterProcessCommunicationServer();

            // Sets the label for the current status, because no change event has been raised yet.
            UpdateActionButtonContent();
            SetupController.Instance.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(SetupController.SetupStatus))
                {
                    // BeginInvoke queues the label update on this window's dispatcher, so the
                    // handler never touches ActionButton on whichever thread raised the event.
                    _ = Dispatcher.BeginInvoke(UpdateActionButtonContent);
                }
            };
        }

        /// <summary>
        /// Maps the setup status to a localized button label. Any status other than NotInstalled,
        /// UpdateAvailable or Complete, such as UpdateAvailableYetAlreadyLatest, clears the
        /// content.
        /// </summary>
        private void UpdateActionButtonContent()
        {
            switch (SetupController.Instance.SetupStatus)
            {
                case SetupStatus.NotInstalled:
                    ActionButton.Content = LocalizationTable.Instance.Get("#Action_Install");
                    break;
                case SetupStatus.UpdateAvailable:
                    ActionButton.Content = LocalizationTable.Instance.Get("#Action_Update");
                    break;
                case SetupStatus.Complete:
                    ActionButton.Content = LocalizationTable.Instance.Get("#Action_Play");
                    break;
                default:
                    ActionButton.Content = null;
                    break;
            }
        }

        protected override async void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);

            // An async void override. The _shown flag makes later render events return at once.
            if (_shown) return;
            _shown = true;

            // Kept disabled until the publisher client is initialized and the first update check
            // has set the setup status, so the action button cannot be used earlier.
            ContentGrid.IsEnabled = false;

            if (!SecurityUtils.IsVerifyTrustSelf())
            {
                Application.Current.Shutdown();
            }

            Q5Log.Write(LogType.Info, "MainWindow Initializing Publisher Client");
            await InitializePublisherClient();
            // Maintenance mode is read from the publisher client only after InitializeAsync
            // completes.
            if (PublisherClient.IsMaintenance)
            {
                TaskDialogUtils.GetTaskDialog().Initialize(
                    LocalizationTable.Instance.Get("#UnderMaintenance"),
                    LocalizationTable.Instance.Get("#UnderMaintenance"),
                    TaskDialogCommonButtonFlags.OK,
                    TaskDialog.IconError).ShowDialog(this);
                Application.Current.Shutdown(BuildConstant.ReturnCodeIsMaintenance);
            }

            Q5Log.Write(LogType.Info, "MainWindow Check for Updates");

            await CheckForUpdates();

            // Started after the initial check, so the first periodic check comes one full interval
            // later.
            _updateCheckingPeriodTimer.Start();

            ContentGrid.IsEnabled = true;

            // The handler's int result goes back to the sending process. An uninstall request runs
            // UninstallView and then re-checks updates so the setup status reflects the removal.
            // Any other message returns 0.
            _ipcServer.Received += async (args) =>
            {
                if (args.Uninstall)
                {
                    Q5Log.Write(LogType.Info, "PC Client Uninstalling progress start...");
                    UninstallView view = new UninstallView();
                    var result = await view.ViewAsync(args);
                    await CheckForUpdates();
                    return result;
                }

                return 0;
            };
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // When no setup work is running, the window closes without a prompt. For any other
            // status the user must confirm, and anything but Yes cancels the close.
            switch (SetupController.Instance.SetupStatus)
            {
                case SetupStatus.NotInstalled:
                case SetupStatus.Complete:
                case SetupStatus.UpdateAvailable:
                case SetupStatus.UpdateAvailableYetAlreadyLatest:
                    _ipcServer?.Dispose();
                    _updateCheckingPeriodTimer.Stop();
                    break;

                default:
                    var result = TaskDialogUtils.GetTaskDialog().Initialize(
                        LocalizationTable.Instance.Get("#Message_Ask_Exit_Instruction"),
                        LocalizationTable.Instance.Get("#Message_Ask_Exit_Content"),
                        TaskDialogCommonButtonFlags.Yes | TaskDialogCommonButtonFlags.No,
                        TaskDialog.IconWarning).ShowDialog(this);
                    if (result != TaskDialogResult.Yes)
                    {
                        e.Cancel = true;
                    }
                    else
                    {
                        _ipcServer.Dispose();
                        _updateCheckingPeriodTimer.Stop();
                    }
                    
                    break;
            }
        }

        public async void ActionButton_Click(object sender, RoutedEventArgs e)
        {
            // Clicks are ignored until the publisher client has finished initializing.
            if (PublisherClient.Status != ClientInitializeStatus.Initialized)
            {
                return;
            }

            // Disabled for the whole awaited operation so that repeated clicks cannot start a
            // second one. Statuses without a case do nothing before the button is re-enabled.
            ActionButton.IsEnabled = false;

            switch (SetupController.Instance.SetupStatus)
            {
                case SetupStatus.NotInstalled:
                    Q5Log.Write(LogType.Info, "PC Client Installing...");
                    await DoInstall();
                    break;

                case SetupStatus.UpdateAvailable:
                    Q5Log.Write(LogType.Info, "PC Client Updating...");
                    await DoUpdate();
                    break;

                case SetupStatus.Complete:
                    Q5Log.Write(LogType.Info, "PC Client Playing...");
                    await DoLaunchGame();
                    break;
            }

            ActionButton.IsEnabled = true;
        }

        /// <summary>
        /// The inner try turns known setup failures into dialogs, and the outer finally always
        /// re-runs CheckForUpdates so the status and button match the result. Exceptions that are
        /// not caught still propagate after that check.
        /// </summary>
        private async Task DoInstall(bool ignoreCheckPathContainsNonAscii = false)
        {
            try
            {
                try
                {
                    Q5Log.Write(LogType.Info, "Client Install progress start");
                    await SetupController.Instance.InstallClientAsync(ignoreCheckPathContainsNonAscii);
                }
                catch (PathContainsNonAsciiException)
                {
                    // If the user agrees, the install is retried with the non-ASCII path check
                    // skipped. The nested call runs its own finally, and this call's finally then
                    // runs as well.
                    if (TaskDialogUtils.GetTaskDialog().Initialize(
                        "#Message_Question_Path_Contains_Non_Ascii_Instruction",
                        "#Message_Question_Path_Contains_Non_Ascii_Content",
                        TaskDialogCommonButtonFlags.Yes | TaskDialogCommonButtonFlags.No,
                        TaskDialog.IconWarning).ShowDialog() == TaskDialogResult.Yes)
                    {
                        await DoInstall(true);
                        return;
                    }
                }
                catch (DiskSpaceNotEnoughException)
                {
                    TaskDialogUtils.GetTaskDialog().Initialize(
                        "#Insufficient_Storage_Instruction",
                        "#Insufficient_Storage_Content",
                        TaskDialogCommonButtonFlags.OK,
                        TaskDialog.IconError).ShowDialog();
                }
                catch (SetupFailedException)
                {
                    TaskDialogUtils.GetTaskDialog().Initialize(
                        LocalizationTable.Instance.Get("#Message_Failed_Install_Instruction"),
                        LocalizationTable.Instance.Get("#Message_Failed_Install_Content"),
                        TaskDialogCommonButtonFlags.OK,
                        TaskDialog.IconError).ShowDialog(this);
                }
                catch (System.ComponentModel.Win32Exception ex) when (ex.NativeErrorCode == NativeMethods.ERROR_CANCELLED)
                {
                    // The user declined the elevation prompt of the install helper.
                }
            }
            finally
            {
                await CheckForUpdates();
            }
        }

        /// <summary>
        /// Before updating, looks for running game processes. If any exist, the user must agree to
        /// end them. Answering No returns before the try block, so no update check follows.
        /// </summary>
        private async Task DoUpdate()
        {
            List<Process> alreadyRunning = new List<Process>();
            ProcessUtils.GetProcesses(alreadyRunning, ProcessUtils.MoonlightSculptorProcessNames, ProcessUtils.MoonlightSculptorProcessSelector);

            if (alreadyRunning.Count > 0)
            {
                Q5Log.Write(LogType.Info, "PC Client Uninstalling is waiting to admission Yes or No for aborting.");
                if (TaskDialogUtils.GetTaskDialog().Initialize(
                        "#Message_Update_Abort_Instruction",
                        "#Message_Update_Abort_Content",
                        TaskDialogCommonButtonFlags.Yes | TaskDialogCommonButtonFlags.No)
                    .Silent().ShowDialog() != TaskDialogResult.Yes)
                {
                    return;
                }

                ProcessUtils.KillProcesses(alreadyRunning, ProcessUtils.MoonlightSculptorProcessNames, ProcessUtils.MoonlightSculptorProcessSelector);
            }

            try
            {
                try
                {
                    Q5Log.Write(LogType.Info, "Client Update progress start");
                    // Passes true, so the non-ASCII path check is skipped, which is why there is
                    // no PathContainsNonAsciiException handler here, unlike DoInstall.
                    await SetupController.Instance.InstallClientAsync(true);
                }
                catch (DiskSpaceNotEnoughException)
                {
                    TaskDialogUtils.GetTaskDialog().Initialize(
                        "#Insufficient_Storage_Launcher_Update_Instruction",
                        "#Insufficient_Storage_Launcher_Update_Content",
                        TaskDialogCommonButtonFlags.OK,
                        TaskDialog.IconError).ShowDialog();
                }
                catch (SetupFailedException)
                {
                    TaskDialogUtils.GetTaskDialog().Initialize(
                        LocalizationTable.Instance.Get("#Message_Failed_Install_Instruction"),
                        LocalizationTable.Instance.Get("#Message_Failed_Install_Content"),
                        TaskDialogCommonButtonFlags.OK,
                        TaskDialog.IconError).ShowDialog(this);
                }
                catch (System.ComponentModel.Win32Exception ex) when (ex.NativeErrorCode == NativeMethods.ERROR_CANCELLED)
                {
                    // The user declined the elevation prompt of the install helper.
                }
            }
            finally
            {
                await CheckForUpdates();
            }
        }

        /// <summary>
        /// The launcher hides during launch unless it is set to stay open, and closes after a
        /// successful launch. A launch cancelled by the user (ERROR_CANCELLED) restores the window.
        /// On any other Win32 failure the window is shown again, and the user may choose OK to
        /// reinstall the client.
        /// </summary>
        private async Task DoLaunchGame()
        {
            Q5Log.Write(LogType.Info, "Launch Client progress start");

            if (!ClientLauncher.Instance.NoExitLauncherAfterClientLaunch)
            {
                Hide();
            }

            // Shown while LaunchAsync runs, whether or not the main window is hidden.
            SplashWindow splashWindow = new SplashWindow();
            splashWindow.Show();

            // Set only on a non-cancel Win32 failure, so the launcher stays open after a failed
            // launch.
            var failed = false;
            try
            {
                await ClientLauncher.Instance.LaunchAsync();
            }
            catch (System.ComponentModel.Win32Exception ex)
            {
                if (ex.NativeErrorCode == NativeMethods.ERROR_CANCELLED)
                {
                    Show();
                    splashWindow.Close();
                    return;
                }

                failed = true;
                // The dialog is awaited asynchronously. The main window is shown again whatever
                // the user chooses.
                var result = await TaskDialogUtils.GetTaskDialog().Initialize(
                        "#Message_Launcher_Damage_Detect_Process_Instruction",
                        "#Message_Launcher_Damage_Detect_Process_Content",
                        TaskDialogCommonButtonFlags.OK | TaskDialogCommonButtonFlags.Cancel,
                        TaskDialog.IconError).ShowDialogAsync();
                Show();
                if (result == TaskDialogResult.OK)
                {
                    splashWindow.Close();
                    // Set to null so the final splashWindow?.Close() does not close it a second
                    // time before the reinstall.
                    splashWindow = null;
                    await DoInstall();
                }
            }

            // After a successful launch the launcher closes, unless it is configured to stay open.
            if (!failed && !ClientLauncher.Instance.NoExitLauncherAfterClientLaunch)
            {
                Close();
            }

            splashWindow?.Close();
        }

        private void FamilySites_Click(object sender, RoutedEventArgs e)
        {
            // The clicked element's DataContext is the FamilySitesDesc item it was bound to.
            var item = ((Tables.FamilySitesDesc)((FrameworkElement)sender).DataContext);

            var key = item.WebUrlKey;

            Q5Log.WriteFormat(LogType.Info, "Family site click: {0}", key);

            // An unknown key, or a key mapped to a null row, is logged and the click is ignored.
            if (!WebPageUrlTable.Instance.TryGet(key, out WebPageUrlData row) || row == null)
            {
                Q5Log.WriteFormat(LogType.Error, "Web URL is not found: {0}", key);
                return;
            }

            // Shell execute with the open verb hands the URL to the system's default handler.
            new ProcessExecutor(row.Url)
                .SetShellExecute(true)
                .SetVerbOpen(true)
                .Start();
        }

        private void DevButton_Click(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
        }

        private void MinimizeButton_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void BackgroundImage_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Only a left-button press on the background starts a window drag.
            if (e.ChangedButton == System.Windows.Input.MouseButton.Left)
            {
                DragMove();
            }
        }

        /// <summary>
        /// Each tick runs the full CheckForUpdates, so a periodic check can also prompt for a
        /// launcher update or shut the application down on manifest errors.
        /// </summary>
        private async void UpdateCheckingPeriodTimer_Tick(object sender, EventArgs e)
        {
            Q5Log.Write(LogType.Info, "Update Check by timer period.");
            await CheckForUpdates();
        }

        private void Window_DpiChanged(object sender, DpiChangedEventArgs e)
        {
            // DPI, size and location changes all re-fit the content, because each can change the
            // screen or the scale used for the fit.
            WindowResizeToScreenFit();
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            WindowResizeToScreenFit();
        }

        private void Window_LocationChanged(object sender, EventArgs e)
        {
            WindowResizeToScreenFit();
        }

        /// <summary>
        /// The spinner is visible while the publisher client initializes. On failure the user sees
        /// the server-closed dialog, and the application shuts down with
        /// ReturnCodeServerNotAvailable.
        /// </summary>
        private async Task InitializePublisherClient()
        {
            LoadingSpinner.Visibility = Visibility.Visible;

            bool initialized = await PublisherClient.InitializeAsync();
            if (!initialized)
            {
                Q5Log.Write(LogType.Fatal, "PublisherClient Initialize is failed.");
                TaskDialogUtils.GetTaskDialog().Initialize(
                    "#Message_ServerClosed_Instruction",
                    "#Message_ServerClosed_Content",
                    TaskDialogCommonButtonFlags.OK,
                    TaskDialog.IconError).ShowDialog();
                Application.Current.Shutdown(BuildConstant.ReturnCodeServerNotAvailable);
            }

            LoadingSpinner.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Refreshes the manifest and branches on its error code. Only NoError continues, first to
        /// the launcher version check and then to SetupController.RefreshAsync, whose SetupStatus
        /// changes reach the button through the constructor's PropertyChanged handler. Every other
        /// code shows a dialog and shuts down with ReturnCodeManifestError.
        /// </summary>
        private async Task CheckForUpdates()
        {
            ManifestClientResult manifestResult = await ManifestClient.RefreshAsync();
            switch (manifestResult.ErrorCode)
            {
                case ManifestClientErrorCode.InvalidManifest:
                    Q5Log.WriteFormat(LogType.Error, "Client Manifest Download exception: {0}", manifestResult.RelatedException);
                    // An invalid manifest is sent to the crash reporter. ManifestNotFound is only
                    // logged and reported to the user as server closed.
                    CrashReporter.CrashReporter.SendException(manifestResult.RelatedException);
                    TaskDialogUtils.GetTaskDialog().Initialize(
                        "#Message_Invalid_Data_Instruction",
                        "#Message_Invalid_Data_Content",
                        TaskDialogCommonButtonFlags.OK,
                        TaskDialog.IconError).ShowDialog();
                    Application.Current.Shutdown(BuildConstant.ReturnCodeManifestError);
                    return;
                case ManifestClientErrorCode.ManifestNotFound:
                    Q5Log.WriteFormat(LogType.Error, "Client Manifest Download exception: {0}", manifestResult.RelatedException);
                    TaskDialogUtils.GetTaskDialog().Initialize(
                        "#Message_ServerClosed_Instruction",
                        "#Message_ServerClosed_Content",
                        TaskDialogCommonButtonFlags.OK,
                        TaskDialog.IconError).ShowDialog();
                    Application.Current.Shutdown(BuildConstant.ReturnCodeManifestError);
                    return;
                // Any error code other than the three named ones comes here. The exception is
                // passed into the formatted dialog content as well as to the crash reporter.
                default:
                    Q5Log.WriteFormat(LogType.Error, "Client Manifest Download unknown exception: {0}", manifestResult.RelatedException);
                    CrashReporter.CrashReporter.SendException(manifestResult.RelatedException);
                    TaskDialogUtils.GetTaskDialog().Initialize(
                        "#Message_Unknown_Error_Instruction",
                        LocalizationTable.Instance.GetFormat("#Message_Unknown_Error_Content", manifestResult.RelatedException),
                        TaskDialogCommonButtonFlags.OK,
                        TaskDialog.IconError).ShowDialog();
                    Application.Current.Shutdown(BuildConstant.ReturnCodeManifestError);
                    return;
                case ManifestClientErrorCode.NoError:
                    CheckForLauncherUpdate();
                    await SetupController.Instance.RefreshAsync();
                    return;
            }
        }

        /// <summary>
        /// Compares the manifest's launcher version with the running assembly's version. For
        /// example, manifest 1.3.0 against running 1.2.9 counts as newer and prompts. A missing
        /// manifest or launcher entry counts as stable.
        /// </summary>
        private void CheckForLauncherUpdate()
        {
            Version version = AssemblyInfo.Version;
            if (ManifestClient.Manifest != null && ManifestClient.Manifest.Launcher != null && ManifestClient.Manifest.Launcher.Version > version)
            {
                Q5Log.Write(LogType.Info, "Launcher Update Status is New Update exists.");
                TaskDialogUtils.AskUpdateTaskDialog.ShowDialog(yesResult: _ =>
                {
                    // Yes opens the download window modally, owned by this window.
                    new LauncherUpdateDownloadWindow()
                    {
                        Owner = this
                    }.ShowDialog();
                }, noResult: NoResult);
                return;
            }

            Q5Log.Write(LogType.Info, "Launcher Update Status is Stable.");
            return;

            // Answering No to the launcher update is final: a dialog is shown and the application
            // shuts down with ReturnCodeLauncherUpdateDecline.
            void NoResult(TaskDialogUtils _)
            {
                TaskDialogUtils.GetTaskDialog().Initialize(
                    "#Message_Question_Update_Cancel_Instruction",
                    "#Message_Question_Update_Cancel_Content",
                    TaskDialogCommonButtonFlags.OK,
                    TaskDialog.IconError).ShowDialog();
                Application.Current.Shutdown(BuildConstant.ReturnCodeLauncherUpdateDecline);
            }
        }

        private void WindowResizeToScreenFit()
        {
            // TransformToDevice turns the screen's working area from device pixels into
            // device-independent pixels. Until the window has a composition target, a scale of 1.0
            // is used.
            PresentationSource source = PresentationSource.FromVisual(this);
            double m11;
            double m22;
            if (source?.CompositionTarget != null)
            {
                m11 = source.CompositionTarget.TransformToDevice.M11;
                m22 = source.CompositionTarget.TransformToDevice.M22;
            }
            else
            {
                m11 = 1.0;
                m22 = 1.0;
            }

            System.Drawing.Rectangle workingRect = Screen.FromWindow(this).WorkingArea;
            double width = workingRect.Width / m11;
            double height = workingRect.Height / m22;

            bool widthAndHeightProcessed = false;
            // For a narrow screen, the width is fitted first with the height kept in proportion.
            // For example, 1280x720 device pixels at 150% scale gives 853.33x480 DIPs, so the
            // content becomes 853.33 wide and 853.33/960*562 = 499.56 high.
            if (width < BackgroundWidth)
            {
                double contentWidth = width;
                double contentHeight = width / BackgroundWidth * BackgroundHeight;

                ContentGrid.Width = contentWidth;
                ContentGrid.Height = contentHeight;

                widthAndHeightProcessed = true;
            }

            // If the height still does not fit, the content is scaled again. Continuing the
            // example, 480 < 499.56 gives a rate of 480/499.56 ≈ 0.961, so the content becomes
            // about 819.9x480. When the width fitted, only the height is used: 1000x500 DIPs gives
            // 500 high and 500/562*960 ≈ 854.1 wide.
            if (height < Math.Min(ContentGrid.Height, BackgroundHeight))
            {
                if (!widthAndHeightProcessed)
                {
                    double contentHeight = height;
                    double contentWidth = height / BackgroundHeight * BackgroundWidth;

                    ContentGrid.Width = contentWidth;
                    ContentGrid.Height = contentHeight;

                    widthAndHeightProcessed = true;
                }
                else
                {
                    double contentZoomRate = height / ContentGrid.Height;
                    double contentWidth = ContentGrid.Width * contentZoomRate;
                    double contentHeight = ContentGrid.Height * contentZoomRate;

                    ContentGrid.Width = contentWidth;
                    ContentGrid.Height = contentHeight;
                }
            }

            // When the screen holds the full design size, the grid is reset to 960x562, which also
            // undoes an earlier shrink after the window moves to a larger screen.
            if (!widthAndHeightProcessed)
            {
                ContentGrid.Width = BackgroundWidth;
                ContentGrid.Height = BackgroundHeight;
            }
        }

        private async void DevModeClientUninstall_Click(object sender, RoutedEventArgs e)
        {
            await Task.CompletedTask;
        }

        private void DevModeClientRendererDirect3D11_Checked(object sender, RoutedEventArgs e)
        {
        }

        private void DevModeClientRendererDirect3D12_Checked(object sender, RoutedEventArgs e)
        {
        }

        private void DevModeClientRendererVulkan_Checked(object sender, RoutedEventArgs e)
        {
        }

        private void DevModeClientRendererOpenGL_Checked(object sender, RoutedEventArgs e)
        {
        }
    }
}
