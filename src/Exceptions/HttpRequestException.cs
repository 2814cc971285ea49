/*
 * Exception recording the requested address and HTTP status code of a failed request; no message
 * is set.
 */
using System.Net;
namespace Launcher.Exceptions;

[Serializable]
public class HttpRequestException : Exception
{
  public string RequestAddress { get; }
  public HttpStatusCode ErrorCode { get; }

  public HttpRequestException(string requestAddress, HttpStatusCode errorCode)
  {
    RequestAddress = requestAddress;
    ErrorCode = errorCode;
  }
}
