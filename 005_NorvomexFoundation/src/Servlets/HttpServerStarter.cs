using System.Collections.Generic;
using System.Linq;
using System.Net;
using NLog;
using Norvomex.Foundation.HttpServer;

namespace Norvomex.Foundation.Servlets
{
    internal enum HttpServerStatus
    {
        Stopped,
        Running
    }

    /// <summary>
    /// The one HTTP server of the process, on port 2999. Each connection registers its servlets
    /// here; a request goes to every servlet of its path in turn until one handles it.
    /// </summary>
    internal class HttpServerStarter
    {
        internal const int Port = 2999;

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private static readonly HttpServerStarter instance = new HttpServerStarter();

        private readonly List<HttpServlet> servlets = new List<HttpServlet>();
        private readonly object syncRoot = new object();
        private Server server;

        private HttpServerStarter()
        {
        }

        internal static HttpServerStarter Instance
        {
            get { return instance; }
        }

        internal HttpServerStatus Status
        {
            get { return server != null && server.IsListening ? HttpServerStatus.Running : HttpServerStatus.Stopped; }
        }

        /// <summary>
        /// Starts listening once; a port already taken is reported by the server through
        /// "TCPListenerPortOccupiedToken" and leaves the status Stopped.
        /// </summary>
        internal void Start()
        {
            lock (syncRoot)
            {
                if (Status == HttpServerStatus.Running)
                {
                    return;
                }

                if (server == null)
                {
                    server = new Server(new IPEndPoint(IPAddress.Any, Port));
                    server.RequestReceived += OnRequestReceived;
                }

                server.Start();
                Logger.Trace("Start: {0}", Status);
            }
        }

        internal void RegisterHandler(HttpServlet servlet)
        {
            lock (syncRoot)
            {
                if (servlet != null && !servlets.Contains(servlet))
                {
                    servlets.Add(servlet);
                }
            }
        }

        internal void UnregisterHandler(HttpServlet servlet)
        {
            lock (syncRoot)
            {
                servlets.Remove(servlet);
            }
        }

        private void OnRequestReceived(object sender, HttpContext context)
        {
            List<HttpServlet> candidates;
            lock (syncRoot)
            {
                candidates = servlets.Where(s => s.Path == context.Request.Path).ToList();
            }

            foreach (var servlet in candidates)
            {
                servlet.ProcessRequest(context);
                if (context.IsHandled)
                {
                    break;
                }
            }
        }
    }
}
