/*
 * Listens for the browser's redirect on a local HTTP address. Start binds the first free port it
 * can, and each incoming request gets a small page that tries to close its window. The request's
 * query string then goes to the registered callback. The callback is one-shot: it is cleared
 * before it runs, and replacing it first invokes the old one with (false, null) so a waiting
 * caller is released.
 */
using System;
using System.Collections.Specialized;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace Brimeto.ID.Desktop
{
    internal class LocalhostListener : IListener
    {
        public delegate Task CallbackFunction(bool success, NameValueCollection queryString);

        public const string LOOPBACK_ADDRESS = "127.0.0.1";
        /// <summary>
        /// Passing this to Start makes it scan the whole dynamic port range instead of binding one
        /// port.
        /// </summary>
        public const int ANY_PORT = 0;

        public LocalhostListener(string address = LOOPBACK_ADDRESS)
        {
            Address = address;
        }

        public string Address { get; set; }
        public int Port { get; set; }

        private HttpListener _listener;
        private bool _disposed;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Port 0 tries 49152 through 65535 and keeps the first port that starts. Any other value
        /// tries only that port. Port is set only on success, and the first BeginGetContext starts
        /// the accept loop.
        /// </summary>
        public bool Start(int port = ANY_PORT)
        {
            var start = (port == ANY_PORT) ? 49152 : port;
            var end = (port == ANY_PORT) ? IPEndPoint.MaxPort : port;
            for (var i = start; i <= end; i++)
            {
                if (TryOpenPort(i, out _listener))
                {
                    _listener.BeginGetContext(OnHttpListenerGetContext, _listener);
                    Port = i;
                    return true;
                }
            }
            return false;
        }

        public async Task SetCallbackFunction(CallbackFunction callback)
        {
            var temp = Interlocked.Exchange(ref _callback, null);

            if (temp != null)
            {
                // We send a invalid requests to localhost listener to avoid hanging the previous period.
                await temp(false, null);
            }

            // The slot was just set to null, so after this the event holds only the new callback.
            _callback += callback;
        }

        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            _callback = null;

            if (disposing && _listener != null)
            {
                _listener.Stop();
                _listener = null;
            }
            _disposed = true;
        }

        /// <summary>
        /// Used as a single-slot holder for the callback rather than as a multicast event.
        /// </summary>
        private event CallbackFunction _callback;

        /// <summary>
        /// Any failure to add the prefix or start, for example a port already in use, is treated as
        /// unavailable.
        /// </summary>
        private bool TryOpenPort(int port, out HttpListener listener)
        {
            listener = null;
            try
            {
                listener = new HttpListener();
                listener.Prefixes.Add($"http://{Address}:{port}/");
                listener.Start();
                return true;
            }
            catch (Exception)
            {
                listener?.Close();
                listener = null;
                return false;
            }
        }

        /// <summary>
        /// Runs for every request, so the first request to arrive consumes the callback with its
        /// query string. The accept loop is re-armed before the response is written, so later
        /// requests are still served.
        /// </summary>
        [ExcludeFromCodeCoverage]
        private void OnHttpListenerGetContext(IAsyncResult result)
        {
            try
            {
                var listener = (HttpListener)result.AsyncState;
                var context = listener.EndGetContext(result);
                listener.BeginGetContext(OnHttpListenerGetContext, listener);

                // Disposing the writer closes the response stream, so the browser gets the page
                // before the callback runs.
                using (var response = new StreamWriter(context.Response.OutputStream))
                {
                    response.Write(@"
                        <html>
                            <head>
                                <script>window.close()</script>
                            </head>
                            <body>
                                <p>You may now close this window</p>
                            </body>
                        </html>");
                }

                // The callback is run on the thread pool and waited on synchronously. Its
                // exceptions, like those from EndGetContext after Stop, are swallowed by the empty
                // catch.
                Task
                    .Run(async () =>
                    {
                        var temp = Interlocked.Exchange(ref _callback, null);

                        if (temp != null)
                        {
                            await temp(true, context.Request.QueryString);
                        }
                    })
                    .Wait();
            }
            catch
            {
            }
        }
    }
}
