// Stands in for the BestHTTP library's HTTPManager: the global settings and the shared HTTP client.
using System.Net.Http;

using BestHTTP.Logger;

namespace BestHTTP
{
  public static class HTTPManager
  {
    /// <summary>
    /// Kept for callers that set it (null turns logging off); the stand-in logs nothing.
    /// </summary>
    public static ILogger Logger { get; set; }

    internal static readonly HttpClient Client = new HttpClient();
  }
}
