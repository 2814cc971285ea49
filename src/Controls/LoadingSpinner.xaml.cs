using System.Windows.Controls;

namespace Launcher.Controls
{
    /// <summary>
    /// Shown while the publisher client starts.
    /// </summary>
    public partial class LoadingSpinner : UserControl
    {
        public LoadingSpinner()
        {
            InitializeComponent();
        }
    }
}
