namespace Launcher.Publisher
{
    public enum ClientInitializeStatus
    {
        NotInitialized,
        Initialized
    }
}
