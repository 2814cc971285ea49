using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

using Launcher.Setup;

namespace Launcher.Controls
{
    /// <summary>
    /// Shows the install folder, and sets the folder that the user browses to as the one
    /// InstallClientAsync installs into.
    /// </summary>
    public partial class PathSelector : UserControl
    {
        public PathSelector()
        {
            InitializeComponent();
            DataContext = SetupController.Instance;
        }

        private void BrowseButton_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new OpenFolderDialog { InitialDirectory = SetupController.Instance.SetupLocation };
            if (dialog.ShowDialog(Window.GetWindow(this)) == true)
            {
                SetupController.Instance.SetupLocation = dialog.FolderName;
            }
        }
    }
}
