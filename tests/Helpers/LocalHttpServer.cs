using System;
using System.Collections.Generic;
using System.IO;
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
    /// it with what the test's handler returns. It also serves as the proxy the code is pointed at.
    /// </summary>
    public sealed class LocalHttpServer : IDisposable
    {
        private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly Func<HttpRequest, (int status, string contentType, byte[] body)> _handler;

        public readonly BlockingCollectionQueue Requests = new BlockingCollectionQueue();

        public LocalHttpServer(Func<HttpRequest, (int, string, byte[])> handler)
        {
            _handler = handler;
            _listener.Start();
            Task.Run(AcceptLoop);
        }

        public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

        public string Url => "http://127.0.0.1:" + Port + "/";

        public static (int, string, byte[]) Text(string body, string contentType = "text/plain")
        {
            return (200, contentType, Encoding.UTF8.GetBytes(body));
        }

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
                Requests.Add(request);
                (int status, string contentType, byte[] content) = _handler(request);
                byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 " + status + " X\r\nContent-Type: " + contentType
                    + "\r\nContent-Length: " + content.Length + "\r\nConnection: close\r\n\r\n");
                stream.Write(head, 0, head.Length);
                stream.Write(content, 0, content.Length);
            }
        }

        public void Dispose()
        {
            _listener.Stop();
        }

        public class BlockingCollectionQueue
        {
            private readonly System.Collections.Concurrent.BlockingCollection<HttpRequest> _items = new System.Collections.Concurrent.BlockingCollection<HttpRequest>();

            public void Add(HttpRequest r) => _items.Add(r);

            /// <summary>The next request, or null after the timeout.</summary>
            public HttpRequest Next(int timeoutMs = 10000) => _items.TryTake(out HttpRequest r, timeoutMs) ? r : null;
        }
    }
}
