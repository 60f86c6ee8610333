using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;

namespace Norvomex.Foundation.HttpServer
{
    /// <summary>
    /// Represents an incoming HTTP request.
    /// </summary>
    public class HttpRequest
    {
        internal HttpRequest()
        {
            ContentEncoding = Encoding.Default;
            ContentLength64 = -1L;
            Headers = new NameValueCollection();
            HttpMethod = HttpMethod.Unknown;
            KeepAlive = true;
            ProtocolVersion = new Version(1, 1);
        }

        /// <summary>
        /// Gets the media types which are acceptable for the response. 
        /// </summary>
        public string[] AcceptTypes { get; internal set; }

        /// <summary>
        /// Gets the text encoding that is used when transmitting the entity body on the underlying stream.
        /// </summary>
        public Encoding ContentEncoding { get; internal set; }

        /// <summary>
        /// Gets the length of the entity body on the underlying stream.
        /// </summary>
        public long ContentLength64 { get; internal set; }

        /// <summary>
        /// Gets the media type of the entity body sent by the client in the underlying stream, or null if no type was specified.
        /// </summary>
        public string ContentType { get; internal set; }

        /// <summary>
        /// Gets the cookie string included in the HTTP request.
        /// </summary>
        public string CookieString { get; internal set; }

        /// <summary>
        /// Gets a Boolean value that indicates whether the request has associated body data.
        /// </summary>
        public bool HasEntityBody { get; internal set; }

        /// <summary>
        /// Gets the collection of header name/value pairs sent in the request.
        /// </summary>
        public NameValueCollection Headers { get; internal set; }

        /// <summary>
        /// Gets the HTTP method specified by the client. 
        /// </summary>
        public HttpMethod HttpMethod { get; internal set; }

        /// <summary>
        /// Gets a stream that contains the body data sent by the client.
        /// </summary>
        public Stream InputStream { get; internal set; }

        /// <summary>
        /// Gets a Boolean value that indicates whether the TCP connection should be kept open after a response is sent to the client.
        /// </summary>
        public bool KeepAlive { get; internal set; }

        /// <summary>
        /// Gets the server IP address and port number close to the client.
        /// </summary>
        public IPEndPoint LocalEndPoint { get; internal set; }

        /// <summary>
        /// Gets the Uniform Resource Identifier (URI) of the requested resource.
        /// </summary>
        public string Path { get; internal set; }

        /// <summary>
        /// Gets the version number of the HTTP that the client used.
        /// </summary>
        public Version ProtocolVersion { get; internal set; }

        /// <summary>
        /// Gets the query string included in the request.
        /// </summary>
        public NameValueCollection QueryString { get; internal set; }

        /// <summary>
        /// Gets the URI requested by the client.
        /// </summary>
        public string RawUrl { get; internal set; }

        /// <summary>
        /// Gets the client IP address and port number close to the server.
        /// </summary>
        public IPEndPoint RemoteEndPoint { get; internal set; }

        /// <summary>
        /// Gets the URI of the requested resource.
        /// </summary>
        public Uri Url { get; internal set; }

        /// <summary>
        /// Gets the URI of the resource from which the requested URI was obtained.
        /// </summary>
        public Uri UrlReferrer { get; internal set; }

        /// <summary>
        /// Gets the user agent string sent by the client.
        /// </summary>
        public string UserAgent { get; internal set; }

        internal Stream UnderlyingStream { get; set; }
    }
}
