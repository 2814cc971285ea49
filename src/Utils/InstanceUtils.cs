using System.Threading;

using Launcher.Setup;

namespace Launcher.Utils
{
	public static class InstanceUtils
	{
		/// <summary>
		/// Held for the life of the first launcher once CheckSingleInstance has created it.
		/// </summary>
		private static Mutex? _instanceMutex;

		private static string InstanceMutexName => InstallConstants.CurrentLauncherUninstallGuid + ".Instance";

		/// <summary>
		/// The pipe that carries the elevated install's progress to the launcher that started it.
		/// </summary>
		public static string SetupInstanceName => InstallConstants.CurrentLauncherUninstallGuid + ".Setup";

		/// <summary>
		/// The pipe on which the running launcher takes a second launcher's arguments.
		/// </summary>
		public static string InterProcessCommunicationName => InstallConstants.CurrentLauncherUninstallGuid + ".Arguments";

		/// <summary>
		/// True for the first running launcher, false for any other.
		/// </summary>
		public static bool CheckSingleInstance()
		{
			var mutex = new Mutex(true, InstanceMutexName, out bool createdNew);
			if (!createdNew)
			{
				mutex.Dispose();
				return false;
			}

			_instanceMutex = mutex;
			return true;
		}
	}
}
