/*
 * Setup failure exception, optionally wrapping the underlying cause with a null message.
 */
namespace Launcher.Exceptions;

[Serializable]
public class SetupFailedException : Exception
{
  public SetupFailedException()
  {
  }

  public SetupFailedException(Exception innerException) : base(null, innerException)
  {
  }
}
