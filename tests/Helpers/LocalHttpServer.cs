using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using RegistrationService;

namespace CareCenter.Tests.Helpers
{
    /// <summary>
    /// A plain HTTP/1.1 server on 127.0.0.1 for the tests: it records each request and answers
    /// it with the text the test's handler returns, the second half of it once midway is set when
    /// one is given. It also serves as the proxy the code is pointed at.
    /// </summary>
    public sealed class LocalHttpServer : IDisposable
    {
        private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly Func<HttpRequest, string> _handler;
        private readonly BlockingCollection<HttpRequest> _requests = new BlockingCollection<HttpRequest>();
        private readonly WaitHandle _midway;

        public LocalHttpServer(Func<HttpRequest, string> handler, WaitHandle midway = null)
        {
            _handler = handler;
            _midway = midway;
            _listener.Start();
            Task.Run(AcceptLoop);
        }

        public string Url => "http://127.0.0.1:" + ((IPEndPoint)_listener.LocalEndpoint).Port + "/";

        /// <summary>The next request, or null after the timeout.</summary>
        public HttpRequest Next(int timeoutMs = 10000) => _requests.TryTake(out HttpRequest request, timeoutMs) ? request : null;

        private async Task AcceptLoop()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = await _listener.AcceptTcpClientAsync();
                }
                catch (Exception)
                {
                    return;
                }
                _ = Task.Run(() => Serve(client));
            }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                HttpRequest request = HttpRequest.Read(stream);
                _requests.Add(request);
                byte[] content = Encoding.UTF8.GetBytes(_handler(request));
                byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: text/plain\r\nContent-Length: " + content.Length + "\r\nConnection: close\r\n\r\n");
                stream.Write(head, 0, head.Length);
                stream.Write(content, 0, content.Length / 2);
                _midway?.WaitOne();
                stream.Write(content, content.Length / 2, content.Length - content.Length / 2);
            }
        }

        public void Dispose()
        {
            _listener.Stop();
        }
    }
}
