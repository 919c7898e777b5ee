using System;
using System.IO;
using System.IO.Pipes;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using LogDebug;

namespace ACCPipes
{
    /// <summary>The named pipes between the main window and the program's background services.</summary>
    public static class PipeDef
    {
        /// <summary>The main window listens here for the self-update service's answers.</summary>
        public static string _ACCPipeName_SelfUpdateControl = "ACCPipe_SelfUpdateControl";

        /// <summary>The self-update service listens here for the main window's requests.</summary>
        public static string _ACCPipeName_SelfUpdateService = "ACCPipe_SelfUpdateService";

        /// <summary>The background service listens here for the requests of NamePipeManagement.</summary>
        public static string _ACCPipeName_Service = "ACCPipe_Service";

        /// <summary>The notifier, which shows the toasts, listens here.</summary>
        public static string _ACCPipeName_Notify = "ACCPipe_Notify";
    }

    public enum Commands
    {
        Null,
        /// <summary>The self-update service's answer: argList[0] is its exit code (int).</summary>
        SelfUpdateStatus,
        /// <summary>Asks the self-update service to check for a new version.</summary>
        SelfUpdateCheck,
        /// <summary>Asks the service to start a program: file, arguments, wait, hidden.</summary>
        LaunchProcess,
        /// <summary>Asks the notifier to show a notice: title, content.</summary>
        ShowNotify
    }

    /// <summary>One message on a pipe: a command and its arguments (a List&lt;object&gt;).</summary>
    [Serializable]
    public class TransferData
    {
        public Commands Command;
        public object argList;
    }

    public delegate void DelegateMessage_UI_To_BG(TransferData data);

    /// <summary>A disk a monitor works on and what it does to it, for the main window.</summary>
    [Serializable]
    public struct DiskStatus_forUI
    {
        public string _diskName;
        public string _status;
    }

    /// <summary>Receives the messages sent to a named pipe, one connection each.</summary>
    public class PipeServer
    {
        public event DelegateMessage_UI_To_BG PipeMessage_UI_To_BG;

        public void Listen(string pipeName)
        {
            new Thread(() => Serve(pipeName)) { IsBackground = true }.Start();
        }

        private void Serve(string pipeName)
        {
            try
            {
                NamedPipeServerStream next = new NamedPipeServerStream(pipeName, PipeDirection.In, NamedPipeServerStream.MaxAllowedServerInstances);
                while (true)
                {
                    next.WaitForConnection();
                    using (NamedPipeServerStream pipe = next)
                    {
                        // The next instance listens while this message is handled, so none sent
                        // right after it is lost.
                        next = new NamedPipeServerStream(pipeName, PipeDirection.In, NamedPipeServerStream.MaxAllowedServerInstances);
                        TransferData data = (TransferData)new BinaryFormatter().Deserialize(pipe);
                        DelegateMessage_UI_To_BG pipeMessage = PipeMessage_UI_To_BG;
                        if (pipeMessage != null)
                        {
                            pipeMessage(data);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.e("[PipeServer] " + pipeName + " stopped.", e);
            }
        }
    }

    /// <summary>Sends one message to a program's named pipe.</summary>
    public static class PipeClient
    {
        /// <summary>False when no program answers the pipe within the timeout.</summary>
        public static bool Send(string pipeName, TransferData data, int timeoutMs = 3000)
        {
            try
            {
                using (NamedPipeClientStream pipe = new NamedPipeClientStream(".", pipeName, PipeDirection.Out))
                {
                    pipe.Connect(timeoutMs);
                    new BinaryFormatter().Serialize(pipe, data);
                    pipe.Flush();
                    pipe.WaitForPipeDrain();
                }
                return true;
            }
            catch (Exception e)
            {
                Log.e("[PipeClient] send to " + pipeName + " failed.", e);
                return false;
            }
        }
    }
}
