/*
 * Marker exception for a path containing non-ASCII characters; carries no data.
 */
namespace Launcher.Exceptions;

[Serializable]
public class PathContainsNonAsciiException : Exception
{
    public PathContainsNonAsciiException()
    {
    }
}
