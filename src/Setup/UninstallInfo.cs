using System;
using Launcher.Utils;
using Microsoft.Win32;

namespace Launcher.Setup
{
    /// <summary>
    /// The client's entry in the Windows uninstall list. The fields carry the standard value names
    /// and are read and written through RegistrySerializer.
    /// </summary>
    public class UninstallInfo
    {
        private const string TemporaryClientInstallPathValueName = "TemporaryClientInstallPath";

        private static string RegistryKeyPath => @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\" + InstallConstants.CurrentClientRegistryKeyName;

        /// <summary>
        /// The folder of an install in progress lives beside the entry, which exists only once the
        /// install is complete.
        /// </summary>
        private static string TemporaryRegistryKeyPath => @"SOFTWARE\" + InstallConstants.CurrentClientRegistryKeyName;

        [RegistryValue("")]
        public string DisplayName = string.Empty;

        [RegistryValue("")]
        public string Publisher = string.Empty;

        [RegistryValue("")]
        public string DisplayVersion = string.Empty;

        [RegistryValue("")]
        public string DisplayIcon = string.Empty;

        [RegistryValue("")]
        public string InstallLocation = string.Empty;

        [RegistryValue("")]
        public DateTime InstallDate;

        [RegistryValue(false)]
        public bool NoRepair;

        [RegistryValue(false)]
        public bool NoModify;

        [RegistryValue("")]
        public string UninstallString = string.Empty;

        public bool IsNotInstalled { get; private set; }

        /// <summary>
        /// 0.0 when DisplayVersion is empty or unparseable.
        /// </summary>
        public Version Version => Version.TryParse(DisplayVersion, out var version) ? version : new Version();

        /// <summary>
        /// With no entry the client is not installed, and the default folder is offered.
        /// </summary>
        public static UninstallInfo GetInstallerInfo()
        {
            using RegistryKey? key = Registry.LocalMachine.OpenSubKey(RegistryKeyPath, false);
            if (key == null)
            {
                return new UninstallInfo { IsNotInstalled = true, InstallLocation = InstallConstants.DefaultInstallPath };
            }

            return RegistrySerializer.Deserialize<UninstallInfo>(key);
        }

        public void SaveInstallInfo()
        {
            using RegistryKey key = Registry.LocalMachine.CreateSubKey(RegistryKeyPath, true);
            RegistrySerializer.Serialize(key, this);
        }

        public static void RemoveInstallerInfo()
        {
            Registry.LocalMachine.DeleteSubKeyTree(RegistryKeyPath, false);
        }

        /// <summary>
        /// Null clears it.
        /// </summary>
        public static void SetTemporaryClientInstallPath(string? path)
        {
            using RegistryKey key = Registry.LocalMachine.CreateSubKey(TemporaryRegistryKeyPath, true);
            if (path == null)
            {
                key.DeleteValue(TemporaryClientInstallPathValueName, false);
            }
            else
            {
                key.SetValue(TemporaryClientInstallPathValueName, path);
            }
        }

        public static string? GetTemporaryClientInstallPath()
        {
            using RegistryKey? key = Registry.LocalMachine.OpenSubKey(TemporaryRegistryKeyPath, false);
            return key?.GetValue(TemporaryClientInstallPathValueName) as string;
        }
    }
}
