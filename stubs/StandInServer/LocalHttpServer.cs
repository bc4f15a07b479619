using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace sylevo.bookmaker5.standin
{
    /// <summary>
    /// An HTTP listener on 127.0.0.1 that answers each request with the handler; the stand-in
    /// servers and the tests' own listeners run on it.
    /// </summary>
    public sealed class LocalHttpServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly Action<HttpListenerContext> handler;

        public LocalHttpServer(Action<HttpListenerContext> handler) : this(FreePort(), handler)
        {
        }

        public LocalHttpServer(int port, Action<HttpListenerContext> handler)
        {
            this.handler = handler;
            Port = port;
            listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", Port));
            listener.Start();
            new Thread(serve) { IsBackground = true }.Start();
        }

        public int Port { get; }

        /// <summary>host:port, as the program's Server settings take it.</summary>
        public string Host
        {
            get { return "127.0.0.1:" + Port; }
        }

        public static int FreePort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private void serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                try
                {
                    handler(context);
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine(ex);
                    context.Response.StatusCode = 500;
                }
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
