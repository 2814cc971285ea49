using System;

namespace Launcher.Setup
{
	internal struct InstallConstants
	{
		public readonly string DirectoryName;
		public readonly string ClientName;
		public readonly string ClientRegistryKeyName;
		public readonly string LauncherUninstallGuid;

		private InstallConstants(string directoryName, string clientName, string clientRegistryKeyName, string launcherUninstallGuid)
		{
			this.DirectoryName = directoryName;
			this.ClientName = clientName;
			this.ClientRegistryKeyName = clientRegistryKeyName;
			this.LauncherUninstallGuid = launcherUninstallGuid;
		}

		/// <summary>
		/// The single set of names that all Current* accessors read.
		/// </summary>
		private static readonly InstallConstants _installConstants = new("DarkGamer", "DarkGamer", "Moonlight-Sculptor-DarkGamer", "Moonlight-Sculptor-DarkGamer-Launcher");

		// Current Constants
		public static string CurrentDirectoryName => _installConstants.DirectoryName;
		public static string CurrentClientName => _installConstants.ClientName;
		public static string CurrentClientRegistryKeyName => _installConstants.ClientRegistryKeyName;
		public static string CurrentLauncherUninstallGuid => _installConstants.LauncherUninstallGuid;

		/// <summary>
		/// Built under the Program Files folder that matches the process bitness, joined with a
		/// single backslash.
		/// </summary>
		public static string DefaultInstallPath => Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + @"\" + CurrentDirectoryName;
	}
}
