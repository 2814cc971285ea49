/*
 * Holds the install names for the normal and the Japan build, and exposes the set that matches the
 * current build. Each Current* property and DefaultInstallPath re-read AssemblyInfo.IsJapanBuild
 * on every access, so they all come from the same one of the two static instances.
 */
using Launcher.Diagnostics;
using System;

namespace Launcher.Setup
{
    internal struct InstallConstants
    {
        /// <summary>
        /// Default set, used whenever the build is not flagged as the Japan build.
        /// </summary>
        private static readonly InstallConstants _installConstants = new InstallConstants(
            "DarkGamer",
            "DarkGamer",
            "Moonlight-Sculptor-DarkGamer",
            "Moonlight-Sculptor-DarkGamer-Launcher");

        private static readonly InstallConstants _japanInstallConstants = new InstallConstants(
            "DarkGamer - Japan",
            "DarkGamer_Japan",
            "Moonlight-Sculptor-DarkGamer-Japan",
            "Moonlight-Sculptor-DarkGamer-Launcher-Japan");

        public readonly string DirectoryName;
        public readonly string ClientName;
        public readonly string ClientRegistryKeyName;
        public readonly string LauncherUninstallGuid;

        private InstallConstants(string directoryName, string clientName, string clientRegistryKeyName, string launcherUninstallGuid)
        {
            DirectoryName = directoryName;
            ClientName = clientName;
            ClientRegistryKeyName = clientRegistryKeyName;
            LauncherUninstallGuid = launcherUninstallGuid;
        }

        /// <summary>
        /// Picks one of the two static sets on each call. Nothing is cached, so the result always
        /// follows IsJapanBuild.
        /// </summary>
        private static InstallConstants CurrentInstallConstants
        {
            get
            {
                if (AssemblyInfo.IsJapanBuild)
                {
                    return _japanInstallConstants;
                }

                return _installConstants;
            }
        }

        public static string CurrentDirectoryName => CurrentInstallConstants.DirectoryName;

        public static string CurrentClientName => CurrentInstallConstants.ClientName;

        public static string CurrentClientRegistryKeyName => CurrentInstallConstants.ClientRegistryKeyName;

        public static string CurrentLauncherUninstallGuid => CurrentInstallConstants.LauncherUninstallGuid;

        /// <summary>
        /// Joins the Program Files folder and the directory name with a backslash. For a normal
        /// build with C:\Program Files this gives C:\Program Files\DarkGamer.
        /// </summary>
        public static string DefaultInstallPath => Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + @"\" + CurrentDirectoryName;
    }
}
