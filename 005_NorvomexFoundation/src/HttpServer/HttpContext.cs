using System.Net.Sockets;

namespace Norvomex.Foundation.HttpServer
{
    /// <summary>
    /// One request read from a connection, and the response that will be written back to it.
    /// </summary>
    public class HttpContext
    {
        /// <summary>
        /// Reads the request from the client; throws HttpParseException when it is malformed.
        /// </summary>
        internal HttpContext(TcpClient client)
        {
            Request = HttpRequestBuilder.Build(client);
            Response = HttpResponseBuilder.Build(Request);
        }

        public HttpRequest Request { get; private set; }

        public HttpResponse Response { get; private set; }

        /// <summary>
        /// Gets or sets whether a servlet has answered the request.
        /// </summary>
        public bool IsHandled { get; set; }

        internal HttpServlet Handler { get; set; }
    }
}
