using Norvomex.Foundation.Core;
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

using Cluster.Collections;
using NLog;
using System.Threading;

namespace Norvomex.Foundation.HttpServer {
    /// <summary>
    /// Accepts TCP connections on EndPoint and answers each on a thread-pool thread. Each
    /// connection becomes an HttpContext that is passed to RequestReceived subscribers, and the
    /// resulting response is written back before the connection closes. The listener field is the
    /// shared state between Start, Stop and the accept callback: the callback re-arms itself only
    /// while its listener is still the current one.
    /// </summary>
    public class Server
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private TcpListener listener;

        public Server(IPEndPoint endpoint)
        {
            if (endpoint == null)
                throw new ArgumentNullException("endpoint");
            EndPoint = endpoint;
        }

        public IPEndPoint EndPoint { get; set; }

        public event EventHandler<HttpContext> RequestReceived;

        /// <summary>
        /// True only while a listener exists and its socket is bound.
        /// </summary>
        internal bool IsListening { get { return listener != null && listener.Server.IsBound; } }

        public void Start()
        {
            try
            {
                listener = new TcpListener(EndPoint);
                listener.Start();
                listener.BeginAcceptTcpClient(AcceptTcpClient, listener);
            }
            catch (Exception ex)
            {
                // A start failure such as an occupied port is announced through the MvvmLight
                // messenger with the port number, then logged.
                GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(
                    EndPoint.Port, "TCPListenerPortOccupiedToken");
                Logger.Error(ex);
            }
        }

        private void AcceptTcpClient(IAsyncResult asyncResult)
        {
            var tcpListener = asyncResult.AsyncState as TcpListener;
            if (tcpListener == null)
                return;

            TcpClient tcpClient;
            try
            {
                tcpClient = tcpListener.EndAcceptTcpClient(asyncResult);
                // 改成线程池模式（简单处理问题）
                ThreadPool.QueueUserWorkItem(delegate {
                    HttpResponse response;
                    try {
                        var context = new HttpContext(tcpClient);
                        if (RequestReceived != null) {
                            RequestReceived(this, context);
                            // With subscribers attached, a context left with IsHandled false is
                            // answered with 404; without subscribers the response keeps its
                            // initial status.
                            if (!context.IsHandled)
                                context.Response.StatusCode = (int)HttpStatusCode.NotFound;
                        }
                        response = context.Response;
                    } catch (HttpParseException ex) {
                        Logger.Error(ex, "QueueUserWorkItem: Caught parsing exception with return code {0}",
                            ex.ReturnCode);
                        // A parse error is answered with its status code and no body, on the
                        // client's own stream.
                        response = new HttpResponse(ex.ReturnCode) { UnderlyingStream = tcpClient.GetStream() };
                    } catch (Exception ex) {
                        // Any other failure closes the connection without sending anything.
                        Logger.Error(ex, "QueueUserWorkItem: Caught unexpected exception.");
                        tcpClient.Close();
                        return;
                    }
                    if (response != null)
                        WriteResponse(response);
                    tcpClient.Close();
                }, tcpClient);
            } catch {
                // Reached when EndAcceptTcpClient throws, as it does after Stop; the finally block
                // still runs and re-arms only a current listener.
                return;
            } finally {
                // A stopped listener is no longer the current one and is not armed again.
                if (tcpListener == listener)
                    tcpListener.BeginAcceptTcpClient(AcceptTcpClient, tcpListener);
            }
        }

        private void WriteResponse(HttpResponse response) {
            try {
                var stream = response.UnderlyingStream;
                if (stream == null)
                    throw new ArgumentException("The underlying stream of response is null.", "response");
                if (!stream.CanWrite)
                    throw new ArgumentException("The underlying stream of response cannot be written.", "response");

                // UTF-8 without a byte order mark, so no extra bytes precede the status line;
                // lines end with CRLF as HTTP requires.
                var encoding = new UTF8Encoding(false);
                using (var writer = new StreamWriter(stream, encoding) { NewLine = "\r\n", AutoFlush = true }) {
                    HttpResponseWriter.WriteStatusLine(writer, response);
                    HttpResponseWriter.WriteHeaders(writer, response);

                    if (response.TransferBegan != null)
                        response.TransferBegan(response);
                    // A length of -1 means no body is sent, only the status line and headers.
                    if (response.ContentLength64 != -1)
                        HttpResponseWriter.WriteContent(response);
                }
            } catch (Exception ex) {
                Logger.Error(ex, "WriteResponse: Caught unexpected exception.");
                /*C#通信.下载大文件时连接远程主机被阻断的情况处理：
                这个时候会有IO异常，IO异常里会有System.IO.IOException异常，
                里面写着“已阻止参与已建立的连接。”。然后会触发很多次客户端的连接。
                解决办法是 1 如果用线程直接 Sleep 下在发， 2 修改相关寄存器，使得发
                送的通道（好吧这句就当这是底层的实现）可以被重用*/
                Thread.Sleep(10);
            }
            // TransferEnded runs even when writing failed, and its own errors are only logged.
            if (response.TransferEnded != null) {
                try {
                    response.TransferEnded(response);
                } catch (Exception ex) {
                    Logger.Error(ex, "WriteResponse: TransferEnded: Caught unexpected exception.");
                }
            }
        }

        public void Stop() {
            try {
                // Clearing the field before stopping makes the pending accept callback see a
                // different listener and not re-arm; calling Stop with no listener ends in the
                // catch and is only logged.
                var stopped = listener;
                listener = null;
                stopped.Stop();
            } catch (Exception ex) {
                Logger.Error(ex);
            }
        }
    }
}
