using System;
using System.Threading;

namespace RegistrationService
{
    internal static class Program
    {
        /// <summary>
        /// RegistrationService.exe FOLDER: serves until stopped and writes to FOLDER its certificate
        /// (service.pem) and the URLs the registration code is pointed at (lookup.url, proxy.url).
        /// </summary>
        private static void Main(string[] args)
        {
            using (RegistrationServer server = new RegistrationServer(args[0]))
            {
                System.IO.File.WriteAllText(System.IO.Path.Combine(args[0], "lookup.url"), server.LookupUrl);
                System.IO.File.WriteAllText(System.IO.Path.Combine(args[0], "proxy.url"), server.ProxyUrl);
                Console.WriteLine("Registration service: lookup " + server.LookupUrl + ", service " + server.ServiceUrl);
                foreach (Registration registration in server.Registrations.GetConsumingEnumerable())
                {
                    Console.WriteLine("Received " + registration.Call + " from " + registration.Country + ": "
                        + (registration.Accepted ? "registered" : "refused, " + registration.Reason));
                }
            }
        }
    }
}
