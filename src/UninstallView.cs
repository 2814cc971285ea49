/*
 * Runs the game client uninstall flow. It makes sure the setup status is known, asks the user to
 * confirm, closes any running game processes and then asks the setup controller to remove the
 * client. ViewAsync drives the dialogs and turns each outcome into an integer result code.
 * DeleteClientFiles handles the processes and the removal, and it reports a declined process
 * prompt back through the shared _canceled field. Every dialog takes its silent and force-yes
 * behaviour from the arguments. The codes are -2 after an exception, -1 when the user cancels and
 * 0 otherwise.
 */
namespace Launcher;

using System.Diagnostics;
using System.Threading.Tasks;
using Launcher.CrashReporter;
using Launcher.Diagnostics;
using Launcher.Manifests;
using Launcher.Native;
using Launcher.Setup;
using Launcher.Tables;

public class UninstallView
{
    /// <summary>
    /// Set when the user declines closing the running game, which ends the uninstall as cancelled.
    /// </summary>
    private bool _canceled;

    /// <summary>
    /// The result comes from whichever confirmation branch runs. When the client is missing and
    /// launcher uninstall mode is off, it returns 0 after an informational dialog and never asks
    /// for confirmation.
    /// </summary>
    public async Task<int> ViewAsync(Arguments arguments)
    {
        if (SetupController.Instance.SetupStatus == SetupStatus.Unknown)
        {
            // The manifest comes first, since the setup refresh compares the installed version with
            // it.
            await ManifestClient.RefreshAsync();
            await SetupController.Instance.RefreshAsync();
        }
        // Launcher uninstall mode lets the flow continue even when no client is installed.
        if (SetupController.Instance.SetupStatus == SetupStatus.NotInstalled && !arguments.LauncherUninstall)
        {
            Q5Log.Write(LogType.Info, "PC Client is not installed and Launcher Uninstall Mode is disabled.");

            TaskDialogUtils.GetTaskDialog().Initialize("#Message_Game_Is_Not_Installed_Instruction", "#Message_Game_Is_Not_Installed_Content", TaskDialogCommonButtonFlags.OK).Silent().ShowDialog(null, null, null, null, null, null, null, silent: arguments.Silent, forceYes: arguments.ForceYes);
            return 0;
        }
        Q5Log.Write(LogType.Info, "PC Client Uninstalling admission to User.");

        // Both the yes branch and the no branch produce the final code. The no branch shows a
        // cancellation dialog and returns -1.
        return await TaskDialogUtils.GetTaskDialog().Initialize("#Message_Ask_Uninstall_Instruction", "#Message_Ask_Uninstall_Content", TaskDialogCommonButtonFlags.Yes | TaskDialogCommonButtonFlags.No, TaskDialog.IconWarning).Silent().ShowDialogAsync(null, null, null, yesResult: async (_) =>
        {
            try
            {
                // A false result, from the running-process prompt being declined or
                // RemoveClientAsync returning false, shows no completion dialog; it returns -1 when
                // the prompt was declined and 0 otherwise.
                if (await DeleteClientFiles(arguments))
                {
                    Q5Log.Write(LogType.Info, "PC Client Uninstalled.");

                    TaskDialogUtils.GetTaskDialog().Initialize("#Message_Uninstall_Complete_Instruction", "#Message_Uninstall_Complete_Content", TaskDialogCommonButtonFlags.OK).Silent().ShowDialog(null, null, null, null, null, null, null, silent: arguments.Silent, forceYes: arguments.ForceYes);
                }
            }
            catch (Exception ex)
            {
                Q5Log.Write(LogType.Error, $"PC Client Uninstalling is failed: {ex}");

                CrashReporter.CrashReporter.SendException(ex);
                // The failure dialog puts the full exception text into the localized content
                // through GetFormat.
                TaskDialogUtils.GetTaskDialog().Initialize("#Message_Uninstall_Failed_Instruction", LocalizationTable.Instance.GetFormat("#Message_Uninstall_Failed_Content", ex.ToString()), TaskDialogCommonButtonFlags.OK, TaskDialog.IconError).Silent().ShowDialog(null, null, null, null, null, null, null, silent: arguments.Silent, forceYes: arguments.ForceYes);
                return -2;
            }

            return _canceled ? -1 : 0;
        }, noResult: async (_) =>
        {
            Q5Log.Write(LogType.Info, "PC Client Uninstalling is canceled.");

            TaskDialogUtils.GetTaskDialog().Initialize("#Message_Uninstall_Canceled_Instruction", "#Message_Uninstall_Canceled_Content", TaskDialogCommonButtonFlags.OK).Silent().ShowDialog(null, null, null, null, null, null, null, silent: arguments.Silent, forceYes: arguments.ForceYes);

            await Task.CompletedTask;
            return -1;
        }, defaultResult: 0, silent: arguments.Silent, forceYes: arguments.ForceYes);
    }

    private async Task<bool> DeleteClientFiles(Arguments arguments)
    {
        // This repeats ViewAsync's check against the status as it stands after the user has
        // confirmed.
        if (SetupController.Instance.SetupStatus == SetupStatus.NotInstalled && !arguments.LauncherUninstall)
        {
            Q5Log.Write(LogType.Info, "PC Client is not installed and Launcher Uninstall Mode is disabled.");

            return false;
        }

        // Yields repeatedly while a download or file copy is in progress, so removal does not
        // start during those phases. There is no timeout, so the loop ends only when the status
        // changes.
        while (SetupController.Instance.SetupStatus == SetupStatus.Downloading || SetupController.Instance.SetupStatus == SetupStatus.FileCopying)
        {
            await Task.Yield();
        }

        var moonlightProcesses = new List<Process>();

        Utils.ProcessUtils.GetProcesses(moonlightProcesses, Utils.ProcessUtils.MoonlightSculptorProcessNames, Utils.ProcessUtils.MoonlightSculptorProcessSelector);

        // In normal mode the user may refuse to close the game. In launcher uninstall mode the
        // user only acknowledges with OK, and the processes are killed either way.
        if (moonlightProcesses.Count > 0)
        {
            if (!arguments.LauncherUninstall)
            {
                Q5Log.Write(LogType.Info, "PC Client Uninstalling is waiting to admission Yes or No for aborting.");

                var result = TaskDialogUtils.GetTaskDialog().Initialize("#Message_Uninstall_Abort_Process_Running_Instruction", "#Message_Uninstall_Abort_Process_Running_Content", TaskDialogCommonButtonFlags.Yes | TaskDialogCommonButtonFlags.No).Silent().ShowDialog(null, null, null, null, null, null, null, silent: arguments.Silent, forceYes: arguments.ForceYes);

                // Any result other than Yes counts as declining and cancels the uninstall.
                if (result != TaskDialogResult.Yes)
                {
                    Q5Log.Write(LogType.Info, "PC Client Uninstalling is canceled.");

                    TaskDialogUtils.GetTaskDialog().Initialize("#Message_Uninstall_Canceled_Instruction", "#Message_Uninstall_Canceled_Content", TaskDialogCommonButtonFlags.OK).Silent().ShowDialog(null, null, null, null, null, null, null, silent: arguments.Silent, forceYes: arguments.ForceYes);

                    // The processes are not killed on this path, so their handles are released
                    // here before returning.
                    moonlightProcesses.ForEach(process => process.Dispose());
                    _canceled = true;
                    return false;
                }
            }
            else
            {
                Q5Log.Write(LogType.Info, "PC Client Uninstalling is waiting to admission OK for aborting.");

                _ = TaskDialogUtils.GetTaskDialog().Initialize("#Message_Launcher_Uninstall_Abort_Process_Running_Instruction", "#Message_Launcher_Uninstall_Abort_Process_Running_Content", TaskDialogCommonButtonFlags.OK).ShowDialog(null, null, null, null, null, null, null, silent: arguments.Silent, forceYes: arguments.ForceYes);
            }

            // The game processes are killed first. Only the loader processes are waited on
            // afterwards.
            Utils.ProcessUtils.KillProcesses(moonlightProcesses, Utils.ProcessUtils.MoonlightSculptorProcessNames, Utils.ProcessUtils.MoonlightSculptorProcessSelector);
            // KillProcesses leaves the list empty, and it is refilled with the loader processes for
            // the wait below.
            Utils.ProcessUtils.GetProcesses(moonlightProcesses, Utils.ProcessUtils.LoaderProcessNames, Utils.ProcessUtils.LoaderProcessSelector);

            // Polls with Task.Yield until every loader process has exited. There is no timeout, so
            // a loader that never exits blocks the uninstall.
            while (moonlightProcesses.Any(process => !process.HasExited))
            {
                await Task.Yield();
            }

            moonlightProcesses.ForEach(process => process.Dispose());
        }

        // The setup controller's result becomes this method's result. The flag passes launcher
        // uninstall mode through to the removal.
        return await SetupController.Instance.RemoveClientAsync(arguments.LauncherUninstall);
    }
}
