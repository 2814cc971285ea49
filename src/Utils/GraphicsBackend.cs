namespace Launcher.Utils
{
    public enum GraphicsBackend
    {
        Default,
        Direct3D11,
        Direct3D12,
        Vulkan,
        OpenGL
    }
}
