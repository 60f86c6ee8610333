/*
 * Creates the reply for a request: it writes to the request's network stream, carries its
 * keep-alive choice and sends the body in 64 KiB blocks.
 */
using System;

namespace Norvomex.Foundation.HttpServer
{
    internal static class HttpResponseBuilder
    {
        internal static HttpResponse Build(HttpRequest request)
        {
            if (request == null)
                throw new ArgumentNullException("request");

            return new HttpResponse
            {
                UnderlyingStream = request.UnderlyingStream,
                KeepAlive = request.KeepAlive,
                BlockSize = 0x10000
            };
        }
    }
}
