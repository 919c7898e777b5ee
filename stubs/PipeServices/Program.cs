// Stand-in for the product's programs at the other end of the named pipes that the main window,
// the recovery plug-in and the monitors talk to; they are separate programs, not part of this
// project. One console program serves all of them:
// - the app-install service on "treadstone_asmc_service": it reads the command that TsDotNetLib
//   writes (the AES-encrypted GUID of a recommended app), runs the Installer of the package folder
//   whose decrypted Setting.xml holds that GUID, with its Parameter, and answers as
//   SModeChangeWindow.InstallPackage reads it: status 4 when the installer ran (its exit code as
//   the error code), 2 when no package has the GUID;
// - the self-update service on PipeDef._ACCPipeName_SelfUpdateService: it reads the newest version
//   from the address given with --update-url and answers on PipeDef._ACCPipeName_SelfUpdateControl
//   with SelfUpdateStatus 1124 when it cannot read it, 1125 when it is not newer than the installed
//   DisplayVersion that the about overlay shows, and 0 when it is newer (the real service would
//   then update);
// - the background service on PipeDef._ACCPipeName_Service: LaunchProcess starts the file with its
//   arguments, hidden and waiting as asked;
// - the notifier on PipeDef._ACCPipeName_Notify: ShowNotify prints the title and the content with
//   the time.
// PipeServices.exe [--apps FOLDER] [--update-url URL]
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Net;
using System.Text;
using System.Xml;
using ACCPipes;
using Alririo.CareCenter.ACCUtilities;
using Alririo.CareCenter.Plugin;
using Microsoft.Win32;

namespace PipeServices
{
    internal static class Program
    {
        private const int STATUS_INSTALLED = 4;
        private const int STATUS_NO_PACKAGE = 2;
        private const int UPDATE_NO_NETWORK = 1124;
        private const int UPDATE_NO_NEW_VERSION = 1125;
        private const int UPDATE_NEW_VERSION = 0;

        private static string _appsFolder = @"C:\OEM\Preload\RecommendedApp\";
        private static string _updateUrl = string.Empty;

        private static void Main(string[] args)
        {
            for (int i = 0; i + 1 < args.Length; i++)
            {
                if (args[i] == "--apps")
                {
                    _appsFolder = args[i + 1];
                }
                else if (args[i] == "--update-url")
                {
                    _updateUrl = args[i + 1];
                }
            }

            PipeServer server = new PipeServer();
            server.PipeMessage_UI_To_BG += Server_PipeMessage;
            server.Listen(PipeDef._ACCPipeName_SelfUpdateService);
            server.Listen(PipeDef._ACCPipeName_Service);
            server.Listen(PipeDef._ACCPipeName_Notify);
            Console.WriteLine("Pipe services: apps in " + _appsFolder + ", newest version at " + _updateUrl);
            ServeInstalls();
        }

        private static void Server_PipeMessage(TransferData data)
        {
            List<object> args = (List<object>)data.argList;
            if (data.Command == Commands.SelfUpdateCheck)
            {
                int code = CheckUpdate();
                Console.WriteLine("SelfUpdateCheck: answered " + code);
                PipeClient.Send(PipeDef._ACCPipeName_SelfUpdateControl, new TransferData()
                {
                    Command = Commands.SelfUpdateStatus,
                    argList = new List<object> { code }
                });
            }
            else if (data.Command == Commands.LaunchProcess)
            {
                ProcessStartInfo startInfo = new ProcessStartInfo((string)args[0], (string)args[1]);
                startInfo.UseShellExecute = false;
                if ((bool)args[3])
                {
                    startInfo.CreateNoWindow = true;
                    startInfo.WindowStyle = ProcessWindowStyle.Hidden;
                }
                try
                {
                    Process process = Process.Start(startInfo);
                    Console.WriteLine("LaunchProcess: started " + startInfo.FileName + " " + startInfo.Arguments);
                    if ((bool)args[2])
                    {
                        process.WaitForExit();
                        Console.WriteLine("LaunchProcess: " + startInfo.FileName + " ended with " + process.ExitCode);
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine("LaunchProcess: " + startInfo.FileName + " could not start: " + e.Message);
                }
            }
            else if (data.Command == Commands.ShowNotify)
            {
                Console.WriteLine(DateTime.Now + " " + args[0] + ": " + args[1]);
            }
        }

        /// <summary>The self-update service's answer to SelfUpdateCheck.</summary>
        private static int CheckUpdate()
        {
            Version newest;
            try
            {
                using (WebClient client = new WebClient())
                {
                    newest = new Version(client.DownloadString(_updateUrl).Trim());
                }
            }
            catch (Exception)
            {
                return UPDATE_NO_NETWORK;
            }

            // The about overlay shows the DisplayVersion of the consumer edition's entry on a
            // consumer model and of the other entry otherwise, the 32-bit view first.
            string guid = "{3F567CF1-F0C6-4BC5-99E2-28CF97003985}";
            if (CheckEnvironment.Instance.CheckModelType() == ACCPlugin.ModelType.Consumer)
            {
                guid = "{AFB52E98-7597-4484-9202-58F0FD3512ED}";
            }
            object installed = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall\" + guid, "DisplayVersion", null);
            if (installed == null)
            {
                installed = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\" + guid, "DisplayVersion", null);
            }
            Version current;
            if (installed != null && Version.TryParse(Convert.ToString(installed), out current) && newest <= current)
            {
                return UPDATE_NO_NEW_VERSION;
            }
            return UPDATE_NEW_VERSION;
        }

        /// <summary>
        /// The app-install service: one command a connection, a command byte and the encrypted GUID
        /// as a byte count and its UTF-16 text; the answer is the command byte, the status, the error
        /// code and the encrypted GUID in the same form.
        /// </summary>
        private static void ServeInstalls()
        {
            NamedPipeServerStream next = new NamedPipeServerStream("treadstone_asmc_service", PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances);
            while (true)
            {
                next.WaitForConnection();
                using (NamedPipeServerStream pipe = next)
                {
                    // The next instance listens while this command is served, so no client is turned away.
                    next = new NamedPipeServerStream("treadstone_asmc_service", PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances);
                    BinaryReader reader = new BinaryReader(pipe);
                    byte command = reader.ReadByte();
                    string cypherGUID = Encoding.Unicode.GetString(reader.ReadBytes(reader.ReadInt32()));
                    string guid = new AES().DecryptData(cypherGUID);

                    int status = STATUS_NO_PACKAGE;
                    int errorCode = -1;
                    foreach (string dir in Directory.Exists(_appsFolder) ? Directory.GetDirectories(_appsFolder) : new string[0])
                    {
                        XmlDocument setting = new XmlDocument();
                        try
                        {
                            setting.LoadXml(new AES().DecryptFileToString(Path.Combine(dir, "Setting.xml")));
                        }
                        catch (Exception)
                        {
                            continue;
                        }
                        XmlNode nodeGUID = setting.SelectSingleNode("/Settings/GUID");
                        if (nodeGUID == null || nodeGUID.InnerText != guid)
                        {
                            continue;
                        }
                        ProcessStartInfo startInfo = new ProcessStartInfo(Path.Combine(dir, "Installer", setting.SelectSingleNode("/Settings/Installer").InnerText));
                        XmlNode nodeParameter = setting.SelectSingleNode("/Settings/Parameter");
                        if (nodeParameter != null)
                        {
                            startInfo.Arguments = nodeParameter.InnerText;
                        }
                        startInfo.UseShellExecute = false;
                        startInfo.CreateNoWindow = true;
                        startInfo.WindowStyle = ProcessWindowStyle.Hidden;
                        using (Process installer = Process.Start(startInfo))
                        {
                            installer.WaitForExit();
                            status = STATUS_INSTALLED;
                            errorCode = installer.ExitCode;
                        }
                        break;
                    }
                    Console.WriteLine("Install " + guid + ": status " + status + ", error code " + errorCode);

                    // The answer goes in one write, as the client reads it with one Read.
                    byte[] text = Encoding.Unicode.GetBytes(cypherGUID);
                    MemoryStream answer = new MemoryStream();
                    BinaryWriter writer = new BinaryWriter(answer);
                    writer.Write(command);
                    writer.Write(status);
                    writer.Write(errorCode);
                    writer.Write(text.Length);
                    writer.Write(text);
                    try
                    {
                        pipe.Write(answer.ToArray(), 0, (int)answer.Length);
                        // The answer stays in the pipe until the client has read it and closed its end.
                        pipe.ReadByte();
                    }
                    catch (IOException)
                    {
                        // The client closed its end early; only this connection ends.
                    }
                }
            }
        }
    }
}
