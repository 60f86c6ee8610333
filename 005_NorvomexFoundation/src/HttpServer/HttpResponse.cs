using System;
using System.IO;
using System.Net;

namespace Norvomex.Foundation.HttpServer
{
    /// <summary>
    /// Provides an access to the response to send to a client. 
    /// </summary>
    public class HttpResponse
    {
        private long contentLength64;
        private string contentType;
        private bool keepAlive;

        internal HttpResponse()
        {
            contentLength64 = -1L;
            Headers = new WebHeaderCollection();
            OutputStream = new MemoryStream();
            ProtocolVersion = new Version(1, 1);
            StatusCode = 200;
        }

        internal HttpResponse(HttpStatusCode statusCode)
            : this()
        {
            StatusCode = (int)statusCode;
        }

        /// <summary>
        /// Gets or set the number of bytes in the body data included in the response.
        /// </summary>
        public long ContentLength64
        {
            get
            {
                return contentLength64;
            }
            set
            {
                if (value < -1)
                    throw new ArgumentException("value");

                contentLength64 = value;
                var data = value == -1L ? null : value.ToString();
                if (Headers[HttpResponseHeader.ContentLength] == null)
                    Headers.Add(HttpResponseHeader.ContentLength, data);
                else
                    Headers[HttpResponseHeader.ContentLength] = data;
            }
        }

        /// <summary>
        /// Gets or set the MIME type of the body data included in the response.
        /// </summary>
        public string ContentType
        {
            get
            {
                return contentType;
            }
            set
            {
                contentType = value;
                if (Headers[HttpResponseHeader.ContentType] == null)
                    Headers.Add(HttpResponseHeader.ContentType, value);
                else
                    Headers[HttpResponseHeader.ContentType] = value;
            }
        }

        /// <summary>
        /// Gets the collection of headers to be returned with this response.
        /// </summary>
        public WebHeaderCollection Headers { get; set; }

        /// <summary>
        /// Gets or set a Boolean value that indicates whether the server requests a persistent connection.
        /// </summary>
        public bool KeepAlive
        {
            get
            {
                return keepAlive;
            }
            set
            {
                keepAlive = value;
                var data = value ? "Keep-Alive" : null;
                if (Headers[HttpResponseHeader.Connection] == null)
                    Headers.Add(HttpResponseHeader.Connection, data);
                else
                    Headers[HttpResponseHeader.Connection] = data;
            }
        }

        /// <summary>
        /// Gets or set a stream to which content is written.
        /// </summary>
        public Stream OutputStream { get; set; }

        public int BlockSize { get; set; }

        /// <summary>
        /// Gets or set a version number of the protocol.
        /// </summary>
        public Version ProtocolVersion { get; set; }

        /// <summary>
        /// Gets or set the status of a response.
        /// </summary>
        public int StatusCode { get; set; }

        internal Stream UnderlyingStream { get; set; }

        internal bool IsPartialContent
        {
            get
            {
                return StatusCode == 206;
            }
        }

        public Action<HttpResponse> TransferBegan { get; set; }

        public Action<long> ContentTransferredChanged { get; set; }

        public Action<HttpResponse> TransferEnded { get; set; }
    }
}
