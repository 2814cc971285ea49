/*
 * Splash window code-behind that builds its XAML-defined UI on construction and exposes a logo
 * image URI chosen by the current language.
 */
using System.Windows;
using Launcher.Tables;

namespace Launcher;

public partial class SplashWindow
{
    /// <summary>
    /// Computed on each read, so it follows the current language; any language without its own
    /// image gets the English logo.
    /// </summary>
    public string LogoImage => LocalizationTable.GetLanguage() switch
    {
        Tables.Language.Korean => "pack://application:,,,/Launcher;component/Resources/Bi.png",
        Tables.Language.TraditionalChinese => "pack://application:,,,/Launcher;component/Resources/Bi_tw.png",
        Tables.Language.Japanese => "pack://application:,,,/Launcher;component/Resources/Bi_jp.png",
        _ => "pack://application:,,,/Launcher;component/Resources/Bi_en.png"
    };

    public SplashWindow()
    {
        InitializeComponent();
    }
}
