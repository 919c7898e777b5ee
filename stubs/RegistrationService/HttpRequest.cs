/*
 * Reads one HTTP request: the request line, the headers up to the blank line, then a
 * Content-Length or chunked body, decoded as UTF-8.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace RegistrationService
{
    /// <summary>One HTTP/1.1 request as read off a connection.</summary>
    public class HttpRequest
    {
        public string Method;
        public string Target;
        public readonly Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public string BodyText = "";

        public static HttpRequest Read(Stream stream)
        {
            HttpRequest request = new HttpRequest();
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
            string length;
            string encoding;
            if (request.Headers.TryGetValue("Content-Length", out length))
            {
                byte[] buffer = new byte[int.Parse(length)];
                int read = 0, n;
                while (read < buffer.Length && (n = stream.Read(buffer, read, buffer.Length - read)) > 0)
                {
                    read += n;
                }
                body.Write(buffer, 0, read);
            }
            else if (request.Headers.TryGetValue("Transfer-Encoding", out encoding) && encoding.Equals("chunked", StringComparison.OrdinalIgnoreCase))
            {
                int size;
                while ((size = Convert.ToInt32(ReadLine(stream).Split(';')[0], 16)) > 0)
                {
                    byte[] chunk = new byte[size];
                    int read = 0, n;
                    while (read < size && (n = stream.Read(chunk, read, size - read)) > 0)
                    {
                        read += n;
                    }
                    body.Write(chunk, 0, read);
                    ReadLine(stream);
                }
                // Only one line is read after the last chunk; HTTP/1.1 allows trailer fields
                // there, which this stub does not read.
                ReadLine(stream);
            }
            request.BodyText = Encoding.UTF8.GetString(body.ToArray());
            return request;
        }

        private static string ReadLine(Stream stream)
        {
            StringBuilder line = new StringBuilder();
            int b;
            while ((b = stream.ReadByte()) >= 0 && b != '\n')
            {
                if (b != '\r')
                {
                    line.Append((char)b);
                }
            }
            return line.ToString();
        }
    }
}
