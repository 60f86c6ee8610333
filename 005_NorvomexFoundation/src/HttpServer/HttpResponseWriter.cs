using Norvomex.Foundation.IO;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Threading;

using NLog;

namespace Norvomex.Foundation.HttpServer {
    /// <summary>
    /// Writes an HttpResponse to its connection: the status line and headers through a
    /// StreamWriter, then the body through a producer and consumer pair. A BackgroundWorker reads
    /// OutputStream in BlockSize chunks into a shared DataQueue while the calling thread dequeues
    /// and writes each chunk to UnderlyingStream. The headers must be flushed before WriteContent
    /// runs, since the body goes through a separate writer on the same stream.
    /// </summary>
    internal static class HttpResponseWriter {
        private static Logger Logger = LogManager.GetCurrentClassLogger();

        internal static void WriteStatusLine(StreamWriter writer, HttpResponse response) {
            // With ProtocolVersion 1.1 and status 404 the line starts "HTTP/1.1 404 ", followed by
            // the phrase from HttpReasonPhrase.
            writer.WriteLine("HTTP/{0} {1} {2}", 
                response.ProtocolVersion, response.StatusCode, HttpReasonPhrase.GetStatusDescription(response.StatusCode));
        }

        internal static void WriteHeaders(StreamWriter writer, HttpResponse response) {
            // The "R" format gives the RFC 1123 date form HTTP expects, taken in UTC.
            writer.WriteLine("Date: {0}", DateTime.Now.ToUniversalTime().ToString("R"));
            writer.WriteLine("Server: NorvoMex");
            foreach (var name in response.Headers.AllKeys) {
                var value = response.Headers.Get(name);
                // Skipping null or empty values is how a ContentLength64 of -1 or a KeepAlive of
                // false stays out of the headers.
                if (string.IsNullOrEmpty(value))
                    continue;
                writer.WriteLine("{0}: {1}", name, value);
            }
            writer.WriteLine();
            writer.Flush();
        }

        internal static void WriteContent(HttpResponse response) {
            if (response.OutputStream == null)
                throw new ArgumentException("The underlying stream of response is null.", "response");
            if (!response.OutputStream.CanRead)
                throw new ArgumentException("The underlying stream of response cannot be read.", "response");

            var blockSize = response.BlockSize;
            var queue = new DataQueue(250);
            var readFileTask = new BackgroundWorker { WorkerSupportsCancellation = true };
            readFileTask.DoWork += (send, args) => {
                var task = (BackgroundWorker)send;
                using (var stream = response.OutputStream) {
                    var readDataTimer = new Stopwatch();
                    // Only ContentLength64 bytes from the current position are sent; from position
                    // 100 with length 1000 the loop stops at 1100, reading one 1000-byte block
                    // when BlockSize is 65536.
                    var maximum = stream.Position + response.ContentLength64;
                    readDataTimer.Start();

                    while (maximum > stream.Position && !task.CancellationPending) {
                        if (queue.IsFill)
                            Thread.Sleep(10);
                        else {
							long remaining = maximum - stream.Position;
							byte[] data = new byte[Math.Min((long)blockSize, remaining)];
							if (stream.Read(data, 0, data.Length) == 0)
							{
								break;
							}

							queue.Enqueue(data);
                        }
                    }

                    readDataTimer.Stop();
                    // Milliseconds divided by 1000 in integer arithmetic, so the log shows whole
                    // seconds.
                    Logger.Trace("total reading time is:{0}", readDataTimer.ElapsedMilliseconds / 1000);
                }
            };
            readFileTask.RunWorkerCompleted += (send, args) => {
                if (args.Error != null)
                    Logger.Error("Reading response content failed: {0}", args.Error);
            };
            readFileTask.RunWorkerAsync();

            Write(response, queue, readFileTask);
        }

        static void Write(HttpResponse response, DataQueue queue, BackgroundWorker readDataTask) {
            Logger.Trace("Write: Begin...");
            var writeDataTimer = new Stopwatch();
            using (var writer = new BinaryWriter(response.UnderlyingStream)) {
                writeDataTimer.Start();
                while (true) {
                    // IsBusy is sampled before the dequeue, so once the reader has finished, an
                    // empty queue means every block has been written and the loop may end.
                    var busy = readDataTask.IsBusy;
                    byte[] data;
                    if (queue.TryDequeue(out data)) {
                        try {
                            writer.Write(data, 0, data.Length);
                            writer.Flush();
                        } catch (Exception) {
                            // A failed write stops the reader before the exception propagates.
                            readDataTask.CancelAsync();
                            throw;
                        }
                        // The callback receives the size of each block, not a running total.
                        if (response.ContentTransferredChanged != null)
                            response.ContentTransferredChanged
                                .Invoke(data.Length);
                    } else if (busy)
                        Thread.Sleep(10);
                    else
                        break;
                }
                writeDataTimer.Stop();
                Logger.Trace("total writing time is:{0}", writeDataTimer.ElapsedMilliseconds / 1000);
            }
            Logger.Trace("Write: End...");
        }
    }
}
