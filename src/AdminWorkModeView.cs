/*
 * Checks the admin work mode flag, then dispatches on the work mode argument. Install runs through
 * the setup controller after the publisher, manifest and setup refreshes, in that order. Uninstall
 * is handed to UninstallView, and anything else is rejected. The result is a process exit code
 * taken from BuildConstant.
 */
namespace Launcher
{
    public class AdminWorkModeView
    {
        public async Task<int> ViewAsync(Arguments arguments)
        {
            // Without the admin work mode flag, the call is logged as fatal and ends with -1.
            if (arguments.AdminWorkMode == false)
            {
                Diagnostics.Q5Log.Write(Diagnostics.LogType.Fatal, "Invalid Admin Work Mode operation.");

                return -1;
            }

            // Work modes match ignoring case, and a null WorkMode matches neither branch, so it
            // ends with the invalid work mode code.
            if (string.Equals(arguments.WorkMode, "install", StringComparison.OrdinalIgnoreCase))
            {
                // The CDN address that a relative download_from is joined to comes from the
                // publisher client, and the install state from a refresh after the manifest.
                await Publisher.PublisherClient.InitializeAsync();
                await Manifests.ManifestClient.RefreshAsync();
                await Setup.SetupController.Instance.RefreshAsync();

                var installPath = arguments.InstallPath;

                // An install path is required only for a fresh install; when the client is already
                // installed, InstallPath is ignored and SetupLocation is left unchanged.
                if (Setup.SetupController.Instance.UninstallInfo.IsNotInstalled)
                {
                    if (installPath == null)
                    {
                        return BuildConstant.ReturnCodeAdministratorModeInstallPathNull;
                    }
                    else
                    {
                        Setup.SetupController.Instance.SetupLocation = installPath;
                    }
                }

                try
                {
                    // The communicator is handed to the controller before installing and disposed
                    // when this try block ends.
                    using var commClient = new Setup.SetupCommunicatorClient();

                    Setup.SetupController.Instance.CommunicationClient = commClient;

                    try
                    {
                        // The parent has already checked the path, or the user has accepted it.
                        await Setup.SetupController.Instance.InstallClientAsync(true);
                    }
                    catch (Exception exception)
                    {
                        Diagnostics.Q5Log.WriteFormat(Diagnostics.LogType.Fatal, "Administrator Mode Install Threw Exception: {0}", exception);

                        commClient.ThrowException(exception);
                    }
                }
                catch (Exception exception)
                {
                    // Catches failures creating the communicator as well as anything that escapes
                    // the inner handler, and maps both to the initialize-failed code.
                    Diagnostics.Q5Log.WriteFormat(Diagnostics.LogType.Fatal, "Administrator Mode Install Initialize Failed: {0}", exception);

                    return BuildConstant.ReturnCodeAdministratorModeInstallInitializeFailed;
                }
            }
            else if (string.Equals(arguments.WorkMode, "uninstall", StringComparison.OrdinalIgnoreCase))
            {
                return await new UninstallView().ViewAsync(arguments);
            }
            else
            {
                Diagnostics.Q5Log.WriteFormat(Diagnostics.LogType.Error, "Invalid work mode: {0}", arguments.WorkMode!);

                return BuildConstant.ReturnCodeAdministratorModeInvalidWorkMode;
            }

            // Only the install branch reaches here, once installation and its handler have
            // finished without an exception escaping.
            return BuildConstant.ReturnCodeOk;
        }
    }
}
