using System.Collections.Generic;
using System.Diagnostics;
using ACCPipes;

namespace Alririo.CareCenter.ACCUtilities
{
    /// <summary>
    /// Requests over named pipes: to the program's background service, which runs with the rights
    /// and in the session that the main window and the monitors lack, and to the notifier.
    /// </summary>
    public class NamePipeManagement
    {
        private static NamePipeManagement _instance;

        public static NamePipeManagement Instance
        {
            get { return _instance ?? (_instance = new NamePipeManagement()); }
        }

        /// <summary>
        /// Asks the service to start a program: its file, its arguments, whether to wait for it to
        /// end and whether to run it hidden. False when the service could not be reached.
        /// </summary>
        public bool LaunchProc(ProcessStartInfo startInfo, bool bWaitForExit, bool bHidden)
        {
            return PipeClient.Send(PipeDef._ACCPipeName_Service, new TransferData()
            {
                Command = Commands.LaunchProcess,
                argList = new List<object> { startInfo.FileName, startInfo.Arguments, bWaitForExit, bHidden }
            });
        }

        /// <summary>Asks the notifier to show a notice. False when it could not be reached.</summary>
        public bool showNotify(string title, string content)
        {
            return PipeClient.Send(PipeDef._ACCPipeName_Notify, new TransferData()
            {
                Command = Commands.ShowNotify,
                argList = new List<object> { title, content }
            });
        }
    }
}
