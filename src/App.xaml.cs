/*
 * Deletes the Downloading folder under the application directory, where the launcher update window
 * saves its download, before normal startup continues.
 */
using System.IO;
using System.Windows;

namespace Launcher
{
    /// <summary>
    /// App.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            string downloadingPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Downloading");
            try
            {
                if (Directory.Exists(downloadingPath))
                {
                    // Deletes recursively; any failure is only logged and does not stop startup.
                    Directory.Delete(downloadingPath, true);

                    Diagnostics.Q5Log.Write(Diagnostics.LogType.Info, "Recent Launcher Update file is deleted");
                }
            }
            catch 
            {
                Diagnostics.Q5Log.Write(Diagnostics.LogType.Error, "Recent Launcher Update file is not deleted");
            }

            base.OnStartup(e);
        }
    }
}
