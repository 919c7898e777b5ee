using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace CareCenter.Tests.Helpers
{
    /// <summary>
    /// A plain HTTP/1.1 server on 127.0.0.1 for the tests: it records each request and answers
    /// it with what the test's handler returns. It also serves as the proxy the code is pointed at.
    /// </summary>
    public sealed class LocalHttpServer : IDisposable
    {
        public class Request
        {
            public string Method;
            public string Target;
            public Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            public byte[] Body;

            public string BodyText => Encoding.UTF8.GetString(Body);
        }

        private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly Func<Request, (int status, string contentType, byte[] body)> _handler;

        public readonly BlockingCollectionQueue Requests = new BlockingCollectionQueue();

        public LocalHttpServer(Func<Request, (int, string, byte[])> handler)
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
                Request request = new Request();
                string[] first = ReadLine(stream).Split(' ');
                request.Method = first[0];
                request.Target = first.Length > 1 ? first[1] : "";
                string line;
                while ((line = ReadLine(stream)).Length > 0)
                {
                    int colon = line.IndexOf(':');
                    request.Headers[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
                }
                MemoryStream body = new MemoryStream();
                if (request.Headers.TryGetValue("Content-Length", out string length))
                {
                    byte[] buffer = new byte[int.Parse(length)];
                    int read = 0;
                    while (read < buffer.Length)
                    {
                        int n = stream.Read(buffer, read, buffer.Length - read);
                        if (n <= 0) break;
                        read += n;
                    }
                    body.Write(buffer, 0, read);
                }
                request.Body = body.ToArray();
                Requests.Add(request);
                (int status, string contentType, byte[] content) = _handler(request);
                byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 " + status + " X\r\nContent-Type: " + contentType
                    + "\r\nContent-Length: " + content.Length + "\r\nConnection: close\r\n\r\n");
                stream.Write(head, 0, head.Length);
                stream.Write(content, 0, content.Length);
            }
        }

        private static string ReadLine(Stream stream)
        {
            StringBuilder sb = new StringBuilder();
            int b;
            while ((b = stream.ReadByte()) >= 0 && b != '\n')
            {
                if (b != '\r') sb.Append((char)b);
            }
            return sb.ToString();
        }

        public void Dispose()
        {
            _listener.Stop();
        }

        public class BlockingCollectionQueue
        {
            private readonly System.Collections.Concurrent.BlockingCollection<Request> _items = new System.Collections.Concurrent.BlockingCollection<Request>();

            public void Add(Request r) => _items.Add(r);

            /// <summary>The next request, or null after the timeout.</summary>
            public Request Next(int timeoutMs = 10000) => _items.TryTake(out Request r, timeoutMs) ? r : null;
        }
    }
}
