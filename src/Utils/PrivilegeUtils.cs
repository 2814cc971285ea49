/*
 * Answers two privilege questions for the current user: whether their Windows identity is in the
 * built-in Administrators role, and whether a directory accepts a new file.
 */
using System.IO;
using System.Security.Principal;

namespace Launcher.Utils
{
    public static class PrivilegeUtils
    {
        public static bool IsAdministratorExecutionLevel
        {
            get
            {
                using WindowsIdentity windowsIdentity = WindowsIdentity.GetCurrent();
                WindowsPrincipal currentPrincipal = new WindowsPrincipal(windowsIdentity);
                return currentPrincipal.IsInRole(WindowsBuiltInRole.Administrator);
            }
        }

        public static bool IsUserHasDirectoryWriteablePrivilege(string targetDirectory)
        {
            try
            {
                // Creates a randomly named file that is deleted when its handle closes, so a
                // successful probe leaves nothing behind; any failure, including a missing
                // directory, gives false.
                using (File.Create(Path.Combine(targetDirectory, Path.GetRandomFileName()), 1, FileOptions.DeleteOnClose))
                {
                    return true;
                }
            }
            catch
            {
                return false;
            }
        }
    }
}
