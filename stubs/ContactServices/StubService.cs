/*
 * Stand-in: the base of every stand-in service of this program. Each service serves one outside
 * server of a part on its own loopback port, from a data file under stubs/data.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace ContactServices
{
    public abstract class StubService : IDisposable
    {
        private HttpListener _listener;

        /// <summary>Loopback port the service listens on once started.</summary>
        public int Port { get; private set; }

        /// <summary>http://127.0.0.1:port</summary>
        public string BaseUrl => "http://127.0.0.1:" + Port;

        /// <summary>Starts serving on the port; 0 takes a free one.</summary>
        public StubService Start(int port = 0)
        {
            if (port == 0)
            {
                TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            Port = port;
            _listener = new HttpListener();
            _listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            _listener.Start();
            new Thread(Loop) { IsBackground = true }.Start();
            return this;
        }

        private void Loop()
        {
            while (_listener != null && _listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = _listener.GetContext(); }
                catch (Exception) { return; }
                ThreadPool.QueueUserWorkItem(_ => Serve(ctx));
            }
        }

        private void Serve(HttpListenerContext ctx)
        {
            try { Handle(ctx); }
            catch (Exception ex)
            {
                try { Reply(ctx, 500, "text/plain", ex.Message); } catch (Exception) { }
            }
        }

        /// <summary>Answers one request.</summary>
        protected abstract void Handle(HttpListenerContext ctx);

        protected static string ReadBody(HttpListenerRequest request)
        {
            using (StreamReader reader = new StreamReader(request.InputStream, request.ContentEncoding ?? Encoding.UTF8))
                return reader.ReadToEnd();
        }

        protected static void Reply(HttpListenerContext ctx, int status, string contentType, string body)
        {
            Reply(ctx, status, contentType, Encoding.UTF8.GetBytes(body ?? ""));
        }

        protected static void Reply(HttpListenerContext ctx, int status, string contentType, byte[] body)
        {
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = contentType;
            ctx.Response.ContentLength64 = body.Length;
            ctx.Response.OutputStream.Write(body, 0, body.Length);
            ctx.Response.OutputStream.Close();
        }

        public void Dispose()
        {
            HttpListener listener = _listener;
            _listener = null;
            if (listener != null) listener.Close();
        }
    }
}
