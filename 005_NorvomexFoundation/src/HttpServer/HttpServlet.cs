/*
 * Base for request handlers bound to a Path; ToString gives the concrete type's name.
 */
using Norvomex.Foundation.Core;

namespace Norvomex.Foundation.HttpServer {
    internal abstract class HttpServlet {
        internal abstract string Path { get; }

        internal abstract void ProcessRequest(HttpContext context);

        public override string ToString() {
            return GetType().Name;
        }
    }
}
