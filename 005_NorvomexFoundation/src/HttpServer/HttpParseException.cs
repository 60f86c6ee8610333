/*
 * Signals an HTTP parsing failure and can carry the status code to send back. The status-code
 * constructors all chain into the three-argument one, which sets ReturnCode; the overload without
 * a message takes its text from HttpReasonPhrase.GetStatusDescription for that code.
 */
using System;
using System.Net;
using System.Runtime.Serialization;

namespace Norvomex.Foundation.HttpServer
{
	[Serializable]
	class HttpParseException : Exception
	{
		
		/// <summary>
		/// Constructors without a status code leave ReturnCode at default(HttpStatusCode), which is
		/// zero.
		/// </summary>
		internal HttpParseException() { }
		internal HttpParseException( string message ) : base( message ) { }

		internal HttpParseException(string message, Exception innerException) : base(message, innerException) { }


		internal HttpParseException(HttpStatusCode returnCode, string message) : this(returnCode, message, null) { }
		internal HttpParseException(HttpStatusCode returnCode, Exception innerException) : this(returnCode, HttpReasonPhrase.GetStatusDescription( returnCode ), innerException) { }
		internal HttpParseException(HttpStatusCode returnCode, string message, Exception innerException)
			: base(message, innerException)
		{
			ReturnCode = returnCode;
		}

		internal HttpParseException(SerializationInfo info, StreamingContext context) : base(info, context) { }



		/// <summary>
		/// Set only by the three-argument constructor.
		/// </summary>
		internal HttpStatusCode ReturnCode { get; private set; }
	}
}
