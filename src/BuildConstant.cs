/*
 * Holds constants for the whole build: the update-check period, an inter-process write timeout,
 * process exit codes, task dialog names, and limits for log files and publisher initialization
 * retries.
 */
using System;

namespace Launcher
{
    public static class BuildConstant
    {
        /// <summary>
        /// A 15-minute span, despite the Ticks in its name.
        /// </summary>
        public static readonly TimeSpan UpdateCheckingPeriodTimerTicks = TimeSpan.FromMinutes(15);

        public const int InterProcessCommunicationClientWriteTimeout = 1000;

        /// <summary>
        /// 0 means success, and each failure has its own negative value, returned from view methods
        /// or passed to Application.Shutdown.
        /// </summary>
        public const int ReturnCodeOk = 0;

        public const int ReturnCodeLauncherUpdateDecline = -1;

        public const int ReturnCodeLauncherUpdateDownloadFailure = -2;

        public const int ReturnCodeServerNotAvailable = -3;

        public const int ReturnCodeManifestError = -4;

        public const int ReturnCodeExistAnotherLauncherProcessButThisIsNoInstallMode = -5;

        public const int ReturnCodeAdministratorModeInstallInitializeFailed = -6;

        public const int ReturnCodeAdministratorModeInvalidWorkMode = -7;

        public const int ReturnCodeAdministratorModeInstallPathNull = -8;

        public const int ReturnCodeIsMaintenance = -9;

        public const string TaskDialogSpecifyNameAskUpdate = "AskUpdate";

        public const string TaskDialogTitle = "Moonlight Sculptor";

        public const int MaximumLogFileCount = 30;

        public const int MaximumPublisherInitializeRetryCount = 5;
    }
}
