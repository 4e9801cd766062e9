using System.Net;

namespace ClientSDK.Renrevel {
  /// <summary>
  /// HTTP statuses the clients act on, to compare with APIError.StatusCode.
  /// </summary>
  public static class ErrorStatusCode {
    public const HttpStatusCode UNAUTHORIZED = HttpStatusCode.Unauthorized;
  }
}
