namespace Launcher.Tables
{
    /// <summary>
    /// None is the default, so a localization column that no header names is skipped.
    /// </summary>
    public enum Language
    {
        None,
        Korean,
        TraditionalChinese,
        English,
        Japanese
    }
}
