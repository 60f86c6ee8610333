using System.Net;
using System.Web;

namespace Norvomex.Foundation.HttpServer
{
    /// <summary>
    /// The standard reason phrase of a status code, e.g. 206 gives "Partial Content".
    /// </summary>
    internal static class HttpReasonPhrase
    {
        internal static string GetStatusDescription(int code)
        {
            return HttpWorkerRequest.GetStatusDescription(code);
        }

        internal static string GetStatusDescription(HttpStatusCode code)
        {
            return GetStatusDescription((int)code);
        }
    }
}
