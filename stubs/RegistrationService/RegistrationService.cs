// Stand-in for the vendor's registration web service, a server this project cannot reach. It
// answers what the OOBE registration monitor sends: the URL lookups (plain, or through it as the
// HTTPS proxy of the lookup host), the SOAP RegisterEmailOOBE[V2] calls and the REST
// api/oobe/create upload, over HTTPS with a certificate of its own. A registration is accepted
// when its user data and session key are base64 blobs and its country and language are given;
// otherwise it is refused with the reason.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;

namespace RegistrationService
{
    public class Registration
    {
        public string Call;
        public byte[] UserData;
        public byte[] SessionKey;
        public string Brand;
        public string Country;
        public string Language;
        public string SerialNumber;
        public bool Accepted;
        public string Reason;
    }

    public sealed class RegistrationServer : IDisposable
    {
        private readonly TcpListener _http = new TcpListener(IPAddress.Loopback, 0);
        private readonly TcpListener _https = new TcpListener(IPAddress.Loopback, 0);

        /// <summary>The country the lookups list the service for.</summary>
        public string Country = "US";

        public X509Certificate2 Certificate { get; }

        public BlockingCollection<Registration> Registrations { get; } = new BlockingCollection<Registration>();

        public RegistrationServer(string workFolder)
        {
            Certificate = CreateCertificate(workFolder);
            _http.Start();
            _https.Start();
            Task.Run(() => Accept(_http, false));
            Task.Run(() => Accept(_https, true));
        }

        /// <summary>The lookup the URLRedirection.xml names; it gives the SOAP service.</summary>
        public string LookupUrl => "http://127.0.0.1:" + ((IPEndPoint)_http.LocalEndpoint).Port + "/lookup";

        /// <summary>The proxy through which the fixed lookup host is reached.</summary>
        public string ProxyUrl => "http://127.0.0.1:" + ((IPEndPoint)_http.LocalEndpoint).Port;

        public string ServiceUrl => "https://127.0.0.1:" + ((IPEndPoint)_https.LocalEndpoint).Port + "/";

        /// <summary>A self-signed certificate for 127.0.0.1, made with openssl; its PEM stays in the folder.</summary>
        private static X509Certificate2 CreateCertificate(string folder)
        {
            Directory.CreateDirectory(folder);
            string key = Path.Combine(folder, "service.key"), pem = Path.Combine(folder, "service.pem"), pfx = Path.Combine(folder, "service.pfx");
            Run("req -x509 -newkey rsa:2048 -nodes -days 30 -subj /CN=127.0.0.1 -addext subjectAltName=IP:127.0.0.1 -keyout \"" + key + "\" -out \"" + pem + "\"");
            Run("pkcs12 -export -keypbe PBE-SHA1-3DES -certpbe PBE-SHA1-3DES -macalg sha1 -passout pass:service -inkey \"" + key + "\" -in \"" + pem + "\" -out \"" + pfx + "\"");
            return new X509Certificate2(pfx, "service", X509KeyStorageFlags.Exportable);
        }

        private static void Run(string arguments)
        {
            using (Process openssl = Process.Start(new ProcessStartInfo("openssl", arguments) { UseShellExecute = false, RedirectStandardError = true }))
            {
                openssl.StandardError.ReadToEnd();
                openssl.WaitForExit();
                if (openssl.ExitCode != 0)
                {
                    throw new InvalidOperationException("openssl " + arguments + " failed");
                }
            }
        }

        private async Task Accept(TcpListener listener, bool secure)
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = await listener.AcceptTcpClientAsync();
                }
                catch (Exception)
                {
                    return;
                }
                _ = Task.Run(() => Serve(client, secure));
            }
        }

        private void Serve(TcpClient client, bool secure)
        {
            try
            {
                using (client)
                {
                    Stream stream = client.GetStream();
                    if (secure)
                    {
                        stream = Secure(stream);
                    }
                    HttpRequest request = HttpRequest.Read(stream);
                    if (request.Method == "CONNECT")
                    {
                        // Unlike an HTTP proxy, which opens a tunnel to the host named in the
                        // CONNECT target and relays bytes, this stub answers 200 itself, then runs
                        // TLS with its own certificate and serves the tunneled request as if it
                        // were that host.
                        Write(stream, 200, null, "");
                        stream = Secure(stream);
                        request = HttpRequest.Read(stream);
                    }
                    // Only one request is served before the connection closes, whereas HTTP/1.1
                    // keeps connections open by default; the answers that have a body say
                    // Connection: close.
                    Handle(request, stream);
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("[RegistrationService] " + e.Message);
            }
        }

        private Stream Secure(Stream stream)
        {
            SslStream ssl = new SslStream(stream);
            ssl.AuthenticateAsServer(Certificate);
            return ssl;
        }

        private void Handle(HttpRequest request, Stream stream)
        {
            if (request.Method == "GET" && (request.Target.Contains("/lookup") || request.Target.Contains("id=73737")))
            {
                Write(stream, 200, "text/xml", "<versions><version id=\"5.0.0.0\" url=\"\"/><version id=\"6.0.0.0\" url=\"" + ServiceUrl + "RegistrationService\"/></versions>");
            }
            else if (request.Method == "GET" && (request.Target.Contains("id=84804") || request.Target.Contains("id=84805")))
            {
                Write(stream, 200, "text/xml", "<countries><country isocode=\"" + Country + "\" wsUrl=\"" + ServiceUrl + "\"/></countries>");
            }
            else if (request.Method == "POST" && request.Target.EndsWith("api/oobe/create"))
            {
                Registration registration = ReadMultipart(request);
                Registrations.Add(registration);
                Write(stream, 200, "application/json", new JObject { ["Result"] = registration.Accepted ? "OK" : "Refused", ["Message"] = registration.Reason }.ToString());
            }
            else if (request.Method == "POST" && request.Headers.ContainsKey("SOAPAction"))
            {
                string call = request.Headers["SOAPAction"].Trim('"').Split('/').Last();
                XElement body = XDocument.Parse(request.BodyText).Root.Elements().First(e => e.Name.LocalName == "Body").Elements().First();
                XElement form = body.Elements().First(e => e.Name.LocalName == "registration");
                Func<string, string> field = name => form.Elements().FirstOrDefault(e => e.Name.LocalName == name)?.Value;
                Registration registration = Check(new Registration
                {
                    Call = call,
                    UserData = Base64(field("UserData")),
                    SessionKey = Base64(field("SessioKey")),
                    Brand = field("Brand"),
                    Country = field("CountryCode"),
                    Language = field("LanguageCode"),
                    SerialNumber = field("ProductId")
                });
                Registrations.Add(registration);
                // The answer takes the namespaces of the call: its wrapper's, and the registration's inside.
                XNamespace ns = form.Name.Namespace;
                XNamespace soap = "http://schemas.xmlsoap.org/soap/envelope/";
                XElement answer = new XElement(soap + "Envelope", new XElement(soap + "Body",
                    new XElement(body.Name.Namespace + (body.Name.LocalName + "Response"), new XElement(ns + "RegisterEmailOOBEResult",
                        new XElement(ns + "Valid", registration.Accepted ? "true" : "false"),
                        new XElement(ns + "Code", registration.Accepted ? 0 : 1),
                        new XElement(ns + "Url", ""),
                        new XElement(ns + "Description", registration.Accepted ? "Registered" : registration.Reason)))));
                Write(stream, 200, "text/xml; charset=utf-8", answer.ToString(SaveOptions.DisableFormatting));
            }
            else
            {
                Write(stream, 404, "text/plain", "not found");
            }
        }

        private static Registration ReadMultipart(HttpRequest request)
        {
            // The boundary is everything after boundary=, so a quoted value, which a multipart
            // Content-Type header may carry, keeps its quotes here and then matches no delimiter
            // in the body.
            string boundary = "--" + Regex.Match(request.Headers["Content-Type"], "boundary=(.+)").Groups[1].Value.Trim();
            Registration registration = new Registration { Call = "api/oobe/create" };
            // The parts stand before the closing boundary line; a body without one is cut short.
            int end = request.BodyText.IndexOf("\r\n" + boundary + "--\r\n", StringComparison.Ordinal);
            if (end < 0)
            {
                registration.Reason = "no closing boundary";
                return registration;
            }
            foreach (string part in request.BodyText.Substring(0, end).Split(new[] { boundary }, StringSplitOptions.RemoveEmptyEntries))
            {
                int split = part.IndexOf("\r\n\r\n", StringComparison.Ordinal);
                if (split < 0)
                {
                    continue;
                }
                string name = Regex.Match(part.Substring(0, split), "name=\"([^\"]+)\"").Groups[1].Value;
                string content = part.Substring(split + 4).Trim();
                if (name == "userData")
                {
                    registration.UserData = Base64(content);
                }
                else if (name == "sessionKey")
                {
                    registration.SessionKey = Base64(content);
                }
                else if (name == "oobeUser")
                {
                    JObject user = JObject.Parse(content);
                    registration.Brand = (string)user["oobe"]?["brand"];
                    registration.Country = (string)user["oobe"]?["countryCode"];
                    registration.Language = (string)user["oobe"]?["languageCode"];
                    registration.SerialNumber = (string)user["regProduct"]?["serialNumber"];
                }
            }
            return Check(registration);
        }

        private static Registration Check(Registration registration)
        {
            registration.Reason = registration.UserData == null || registration.UserData.Length == 0 ? "no user data"
                : registration.SessionKey == null || registration.SessionKey.Length == 0 ? "no session key"
                : string.IsNullOrEmpty(registration.Country) ? "no country"
                : string.IsNullOrEmpty(registration.Language) ? "no language" : "";
            registration.Accepted = registration.Reason == "";
            return registration;
        }

        private static byte[] Base64(string text)
        {
            try
            {
                return string.IsNullOrEmpty(text) ? null : Convert.FromBase64String(text);
            }
            catch (FormatException)
            {
                return null;
            }
        }

        private static void Write(Stream stream, int status, string contentType, string body)
        {
            byte[] content = Encoding.UTF8.GetBytes(body);
            // Any status other than 200 gets the phrase Not Found, where HTTP gives each code its
            // own phrase; this stub sends only 200 and 404.
            string head = "HTTP/1.1 " + status + (status == 200 ? " OK" : " Not Found") + "\r\n"
                + (contentType == null ? "" : "Content-Type: " + contentType + "\r\nContent-Length: " + content.Length + "\r\nConnection: close\r\n") + "\r\n";
            byte[] headBytes = Encoding.ASCII.GetBytes(head);
            stream.Write(headBytes, 0, headBytes.Length);
            stream.Write(content, 0, content.Length);
            stream.Flush();
        }

        public void Dispose()
        {
            _http.Stop();
            _https.Stop();
        }
    }
}
