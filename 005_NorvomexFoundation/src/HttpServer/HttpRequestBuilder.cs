/*
 * Turns the bytes of one accepted TCP connection into an HttpRequest. Build records the socket end
 * points, reads the request line and the header lines through a StreamReader over a
 * one-byte-per-read wrapper, then copies the body from the raw network stream when Content-Length
 * is positive. ParseHeader stores each raw header and hands known names to small parsers that fill
 * typed properties. Malformed input is reported as HttpParseException carrying the status code to
 * answer with.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;

namespace Norvomex.Foundation.HttpServer
{
    /// <summary>
    /// Input HTTP Headers:
    /// http://msdn.microsoft.com/en-us/library/aa287673.aspx
    /// </summary>
    internal static class HttpRequestBuilder
    {
        private static readonly Regex ProtocolRegex = new Regex("^HTTP/\\d+.\\d+$", RegexOptions.Compiled);

        /// <summary>
        /// For "text/html; charset=utf-8" group 1 is "text", group 4 "charset" and group 5 "utf-8";
        /// a space inside the parameter makes the match fail.
        /// </summary>
        private static readonly Regex MediaTypeRegex = new Regex(@"^([^ ]+)/([^ ;]+)(;[ ]*([^ ]+)=([^ ]+))?$", RegexOptions.Compiled);

        private static void ParseAccept(string header, HttpRequest request)
        {
            request.AcceptTypes = header.Split(',');
        }

        private static void ParseConnection(string header, HttpRequest request)
        {
            // Matched case-insensitively; any other token leaves KeepAlive at its current value,
            // which starts as true.
            switch (header.ToLowerInvariant())
            {
                case "keep-alive":
                    request.KeepAlive = true;
                    break;

                case "close":
                    request.KeepAlive = false;
                    break;
            }
        }

        private static void ParseContentLength(string header, HttpRequest request)
        {
            try
            {
                // Any parse failure, including an empty or overflowing value, becomes a 400; a
                // negative number parses and is then treated as no body, because Build reads only
                // when the length is above zero.
                request.ContentLength64 = long.Parse(header);
            }
            catch (Exception ex)
            {
                throw new HttpParseException(HttpStatusCode.BadRequest, "The header line Content-Length was unable to parse.", ex);
            }
        }

        private static void ParseContentType(string header, HttpRequest request)
        {
            // ContentType always keeps the full header; the encoding changes only for text media
            // types with a charset parameter, so "application/json; charset=utf-8" leaves
            // ContentEncoding at Encoding.Default.
            request.ContentType = header;
            if (header.Contains(";"))
            {
                var match = MediaTypeRegex.Match(header);
                if (match.Success && match.Groups.Count == 6)
                {
                    var type = match.Groups[1].Value;
                    var name = match.Groups[4].Value;
                    // Quotes are trimmed so charset="utf-8" is looked up as utf-8; an unknown name
                    // makes GetEncoding throw and is answered with 400.
                    var mime = match.Groups[5].Value.Trim('"');
                    if (type.ToLowerInvariant() == "text" && name.ToLowerInvariant() == "charset")
                    {
                        try
                        {
                            request.ContentEncoding = Encoding.GetEncoding(mime);
                        }
                        catch (ArgumentException ex)
                        {
                            throw new HttpParseException(HttpStatusCode.BadRequest, "The header line Content-Type has an unknown charset.", ex);
                        }
                    }
                }
            }
        }

        private static void ParseCookie(string header, HttpRequest request)
        {
            request.CookieString = header;
        }

        private static void ParseHost(string header, HttpRequest request)
        {
            var url = new StringBuilder(Uri.UriSchemeHttp);
            url.Append(Uri.SchemeDelimiter);
            url.Append(header);
            url.Append(request.RawUrl);
            var value = url.ToString();
            try
            {
                request.Url = new Uri(value);
            }
            catch (Exception ex)
            {
                throw new HttpParseException(HttpStatusCode.BadRequest, "The header line Host was invalid.", ex);
            }
        }

        private static void ParseReferer(string header, HttpRequest request)
        {
            try
            {
                request.UrlReferrer = new Uri(header);
            }
            catch (Exception ex)
            {
                throw new HttpParseException(HttpStatusCode.BadRequest, "The header line Referrer was invalid.", ex);
            }
        }

        private static void ParseUserAgent(string header, HttpRequest request)
        {
            request.UserAgent = header;
        }

        private static void ParseIPEndPoint(TcpClient client, HttpRequest request)
        {
            var localEndPoint = client.Client.LocalEndPoint as IPEndPoint;
            if (localEndPoint != null)
                request.LocalEndPoint = localEndPoint;

            var remoteIPEndPoint = client.Client.RemoteEndPoint as IPEndPoint;
            if (remoteIPEndPoint != null)
                request.RemoteEndPoint = remoteIPEndPoint;
        }

        /// <summary>
        /// Expects exactly three space-separated tokens, so "GET /a?x=1 HTTP/1.0" yields method
        /// GET, RawUrl "/a?x=1", Path "/a", a query with x=1 and version 1.0; a double space gives
        /// more tokens and a 400.
        /// </summary>
        private static void ParseRequestLine(StreamReader reader, HttpRequest request)
        {
            if (reader.BaseStream == null)
                throw new ArgumentException("The underlying stream is null.", "reader");

            if (!reader.BaseStream.CanRead)
                throw new ArgumentException("The underlying stream could not be read.", "reader");

            var requestLine = reader.ReadLine();
            if (string.IsNullOrEmpty(requestLine))
                throw new HttpParseException(HttpStatusCode.BadRequest, "The request line is empty.");

            var tokens = requestLine.Split(' ');
            if (tokens.Length != 3)
                throw new HttpParseException(HttpStatusCode.BadRequest, "The request line is invalid.");

            try
            {
                // Method names match the HttpMethod enum case-insensitively; an unknown name is
                // answered with 501 rather than 400.
                request.HttpMethod = (HttpMethod)Enum.Parse(typeof(HttpMethod), tokens[0], true);
            }
            catch (ArgumentException ex)
            {
                throw new HttpParseException(HttpStatusCode.NotImplemented, "The method is unrecognized.", ex);
            }

            if (Uri.IsWellFormedUriString(tokens[1], UriKind.RelativeOrAbsolute))
            {
                request.RawUrl = tokens[1];
                // Only the first question mark splits the target; without one QueryString stays
                // null, and a target ending in "?" also leaves it null.
                var index = tokens[1].IndexOf("?", StringComparison.InvariantCulture);
                if (index == -1)
                    request.Path = tokens[1];
                else
                {
                    request.Path = tokens[1].Substring(0, index);
                    request.QueryString = ParseQueryString(tokens[1].Substring(index + 1));
                }
            }
            else
                throw new HttpParseException(HttpStatusCode.BadRequest, "The request URI is invalid.");

            if (ProtocolRegex.Match(tokens[2]).Success)
            {
                // Substring(5) drops "HTTP/"; the default 1.1 is kept when it matches, 1.0
                // replaces it, and any other version such as 2.0 is answered with 505.
                var version = new Version(tokens[2].Substring(5));
                if (request.ProtocolVersion != version)
                {
                    if (version == new Version(1, 0))
                        request.ProtocolVersion = version;
                    else
                        throw new HttpParseException(HttpStatusCode.HttpVersionNotSupported, "The protocol version is unsupported.");
                }
            }
            else
                throw new HttpParseException(HttpStatusCode.HttpVersionNotSupported, "The protocol identifier is unknown.");
        }

        /// <summary>
        /// For "a=1&amp;b&amp;c=x+y%21" the result holds a="1", b="" and c="x y!", since '+'
        /// becomes a space before percent-decoding. Keys are not decoded, a pair with two '=' signs
        /// gets an empty value, and repeated keys are both added, so NameValueCollection joins
        /// their values with commas.
        /// </summary>
        private static NameValueCollection ParseQueryString(string queries)
        {
            if (string.IsNullOrEmpty(queries))
                return null;

            var result = new NameValueCollection();

            var arys = from query in queries.Split('&')
                       select query.Split('=');
            foreach (var ary in arys)
                result.Add(ary[0], ary.Length == 2 ? Uri.UnescapeDataString(ary[1].Replace('+', ' ')) : string.Empty);

            return result;
        }

        private static void ParseHeaders(StreamReader reader, HttpRequest request)
        {
            if (reader.BaseStream == null)
                throw new ArgumentException("The underlying stream is null.", "reader");

            if (!reader.BaseStream.CanRead)
                throw new ArgumentException("The underlying stream could not be read.", "reader");

            string headerLine;
            // Stops at the blank line ending the header block or when ReadLine returns null at
            // stream end; one bad header aborts the whole request.
            while (reader.BaseStream.CanRead && !string.IsNullOrEmpty(headerLine = reader.ReadLine()))
                ParseHeader(headerLine, request);
        }

        private static void ParseHeader(string headerline, HttpRequest request)
        {
            // Splits at the first colon only, so "Host: localhost:8080" gives value
            // "localhost:8080"; the name keeps its case and spacing, the value is trimmed.
            var index = headerline.IndexOf(":", StringComparison.InvariantCulture);
            if (index == -1)
                throw new HttpParseException(HttpStatusCode.BadRequest, "The header line doesn't have a delimiter.");

            var name = headerline.Substring(0, index);
            var value = headerline.Substring(index + 1).Trim();

            // The message-header might be repeat.
            if (string.IsNullOrEmpty(request.Headers.Get(name)))
                request.Headers.Add(name, value);

            // The raw collection keeps the first non-empty value of a repeated header, yet this
            // switch runs for every occurrence, so typed properties end up with the last one.
            var key = name.ToLowerInvariant();
            switch (key)
            {
                case "accept": ParseAccept(value, request); break;
                case "connection": ParseConnection(value, request); break;
                case "content-length": ParseContentLength(value, request); break;
                case "content-type": ParseContentType(value, request); break;
                case "cookie": ParseCookie(value, request); break;
                case "host": ParseHost(value, request); break;
                case "referer": ParseReferer(value, request); break;
                case "user-agent": ParseUserAgent(value, request); break;
            }
        }

        /// <summary>
        /// Copies exactly ContentLength64 bytes into memory in chunks of at most 8192; a length of
        /// 20000 asks for 8192, 8192 and 3616 bytes, fewer when the network returns less. A length
        /// above int.MaxValue, a body shorter than announced, or any read error all become a 400.
        /// </summary>
        private static void ReadContent(Stream stream, HttpRequest request)
        {
            try
            {
                var length = Convert.ToInt32(request.ContentLength64);
                // Grows with the bytes that arrive, not with the length the client announces.
                var memoryStream = new MemoryStream();

                var reader = new BinaryReader(stream);
                var buffer = new byte[Math.Min(length, 8192)];
                int read;
                while (memoryStream.Length < length && (read = reader.Read(buffer, 0, (int)Math.Min(buffer.Length, length - memoryStream.Length))) > 0)
                {
                    memoryStream.Write(buffer, 0, read);
                }
                if (memoryStream.Length < length)
                {
                    throw new EndOfStreamException("The body ended before Content-Length bytes.");
                }
                memoryStream.Position = 0;
                request.InputStream = memoryStream;
            }
            catch (Exception ex)
            {
                throw new HttpParseException(HttpStatusCode.BadRequest, "Unable to read the body", ex);
            }
        }

        /// <summary>
        /// Requests without Content-Length keep the default -1, so no body is read and InputStream
        /// stays null. Client setup problems surface as ArgumentException, protocol errors as
        /// HttpParseException.
        /// </summary>
        internal static HttpRequest Build(TcpClient client)
        {
            if (client == null)
                throw new ArgumentNullException("client");

            var request = new HttpRequest();
            try
            {
                request.UnderlyingStream = client.GetStream();
            }
            catch (ObjectDisposedException ex)
            {
                throw new ArgumentException("The client has been closed.", "client", ex);
            }
            catch (InvalidOperationException ex)
            {
                throw new ArgumentException("The client is not connected to a remote host.", "client", ex);
            }

            if (!request.UnderlyingStream.CanRead)
                throw new ArgumentException("The underlying stream of client does not support reading.", "client");

            // The reader takes one byte a read, so it holds no body bytes when the headers end.
            var reader = new StreamReader(new ByteByByteStream(request.UnderlyingStream), Encoding.UTF8);
            ParseIPEndPoint(client, request);
            ParseRequestLine(reader, request);
            ParseHeaders(reader, request);
            if (request.ContentLength64 > 0)
                ReadContent(request.UnderlyingStream, request);
            return request;
        }

        /// <summary>
        /// Reads the underlying stream one byte at a time and nothing else.
        /// </summary>
        private sealed class ByteByByteStream : Stream
        {
            private readonly Stream stream;

            internal ByteByByteStream(Stream stream)
            {
                this.stream = stream;
            }

            public override bool CanRead { get { return stream.CanRead; } }
            public override bool CanSeek { get { return false; } }
            public override bool CanWrite { get { return false; } }
            public override long Length { get { throw new NotSupportedException(); } }
            public override long Position { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
            public override void Flush() { }
            /// <summary>
            /// Caps each request at one byte; whatever the wrapped stream returns passes through,
            /// so 0 still signals its end.
            /// </summary>
            public override int Read(byte[] buffer, int offset, int count) { return stream.Read(buffer, offset, Math.Min(count, 1)); }
            public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
            public override void SetLength(long value) { throw new NotSupportedException(); }
            public override void Write(byte[] buffer, int offset, int count) { throw new NotSupportedException(); }
        }
    }
}
