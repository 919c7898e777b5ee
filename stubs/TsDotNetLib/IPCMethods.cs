// Stand-in for TsDotNetLib, the client library of the app-install service that listens on the
// named pipe "treadstone_asmc_service", a separate program that is not part of this project. It
// writes a command as that service's replies are laid out: one command byte, then each string
// argument as a 4-byte byte count and its UTF-16 text.
using System;
using System.IO.Pipes;
using System.Text;

namespace TsDotNetLib
{
    public enum ProductExistFlag
    {
        Unknown,
        NotExist,
        SoftwareExisted
    }

    public static class IPCMethods
    {
        public static void SendCommandByNamedPipe(NamedPipeClientStream client, int command, object[] args)
        {
            client.WriteByte((byte)command);
            foreach (object arg in args)
            {
                byte[] text = Encoding.Unicode.GetBytes(Convert.ToString(arg));
                client.Write(BitConverter.GetBytes(text.Length), 0, 4);
                client.Write(text, 0, text.Length);
            }
            client.Flush();
        }
    }
}
