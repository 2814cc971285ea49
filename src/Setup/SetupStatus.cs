namespace Launcher.Setup
{
    public enum SetupStatus
    {
        Unknown,
        NotInstalled,
        Downloading,
        FileCopying,
        Installing,
        Complete,
        UpdateAvailable,
        UpdateAvailableYetAlreadyLatest,
        Failed
    }
}
