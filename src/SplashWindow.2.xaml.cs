namespace Launcher;

using System.Windows;
using Launcher.Tables;

/// <summary>
/// SplashWindow.xaml에 대한 상호 작용 논리
/// </summary>
public partial class SplashWindow : Window
{
    /// <summary>
    /// Recomputed on every read from the current language, so a binding that reads it after the
    /// language changes gets the matching logo; anything other than Korean or Traditional Chinese
    /// falls back to the English image.
    /// </summary>
    public string LogoImage
    {
        get
        {
            return LocalizationTable.GetLanguage() switch
            {
                Tables.Language.Korean => "pack://application:,,,/Launcher;component/Resources/Bi.png",
                Tables.Language.TraditionalChinese => "pack://application:,,,/Launcher;component/Resources/Bi_tw.png",
                _ => "pack://application:,,,/Launcher;component/Resources/Bi_en.png"
            };
        }
    }

    public SplashWindow()
    {
        this.InitializeComponent();
    }
}
