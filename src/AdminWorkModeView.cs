namespace Launcher
{
    public class AdminWorkModeView
    {
        public async Task<int> ViewAsync(Arguments arguments)
        {
            if (arguments.AdminWorkMode == false)
            {
                Diagnostics.Q5Log.Write(Diagnostics.LogType.Fatal, "Invalid Admin Work Mode operation.");

                return -1;
            }

            if (string.Equals(arguments.WorkMode, "install", StringComparison.OrdinalIgnoreCase))
            {
                await Manifests.ManifestClient.RefreshAsync();

                var installPath = arguments.InstallPath;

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
                    using var commClient = new Setup.SetupCommunicatorClient();

                    Setup.SetupController.Instance.CommunicationClient = commClient;

                    try
                    {
                        await Setup.SetupController.Instance.InstallClientAsync(false);
                    }
                    catch (Exception exception)
                    {
                        Diagnostics.Q5Log.WriteFormat(Diagnostics.LogType.Fatal, "Administrator Mode Install Threw Exception: {0}", exception);

                        commClient.ThrowException(exception);
                    }
                }
                catch (Exception exception)
                {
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

            return BuildConstant.ReturnCodeOk;
        }
    }
}
