/*
 * Counts boots while the machine is not registered and ends the reminder after enough of them.
 * StartMonitor reads ShouldRemind and RebootCount from the value list, which starts from the
 * defaults MonitorPlugin sets. Unless the register success file exists, it adds one to the stored
 * count and writes it back. At six or more, it marks the monitor FINISHED and sets ShouldRemind to
 * 0. It also records which main program is installed; LaunchMain starts that program when a
 * balloon or toast click handler runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using MonitorControlLib;
using Monitor_daNetLib4;
using Alririo.CareCenter.ACCUtilities;
using FullScreenDetector;

using CommLib;
using System.Security.Principal;
using Microsoft.Win32;

namespace ACCSupportMonitor
{
     class MonitorRemindRegister : IMonitorObject
    {
         private string _mainProgramNameACC;
         private string _mainProgramNameACtC;
         /// <summary>
         /// Stays empty when neither program exists, and LaunchMain then does nothing.
         /// </summary>
         private string _targetName;
         private string _RegisterSuccessPath = CommDef._RegisterSuccessFile;
         public override bool StartMonitor()
         {
             // Nothing is counted while an app is full screen on the main display, and the method
             // still returns true.
             if (!CFullScreenDetector.Instance.CurrentAppFullScreenOnMainDisplay())
             {
                     string directory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                     // The main programs are looked for in the parent of the folder that holds
                     // this assembly. CareCenter.exe is preferred over ControlCenter.exe.
                     directory = Directory.GetParent(directory).FullName;
                     _mainProgramNameACC = directory + @"\CareCenter.exe";
                     _mainProgramNameACtC = directory + @"\ControlCenter.exe";
                     _targetName = "";
                     if (File.Exists(_mainProgramNameACC))
                     {
                         _targetName = _mainProgramNameACC;
                     }
                     else if (File.Exists(_mainProgramNameACtC))
                     {
                         _targetName = _mainProgramNameACtC;
                     }

                     int shouldRemind = 1;
                     try
                     {
                         // A missing key or a value that is not a boxed int throws, and the catch
                         // returns false.
                         shouldRemind = (int)((Dictionary<string, object>)_valueLists)["ShouldRemind"];
                         // A reminder that is turned off stops; otherwise the boots are counted
                         // while the machine is not registered.
                         if (shouldRemind == 0)
                         {
                             StopMonitor();
                         }
                         else if (!File.Exists(this._RegisterSuccessPath))
                         {
                             int rebootCount = 0;
                             rebootCount = (int)((Dictionary<string, object>)_valueLists)["RebootCount"];
                             // For example, a stored count of 5 becomes 6 and is written back,
                             // which reaches the limit below.
                             rebootCount += 1;
                             _dataHelper.UpdateValue(_monitorName, "RebootCount", rebootCount, MonitorEnums.RegistryValueType.DWORD);

                             if (shouldRemind == 1)
                             {
                                 // From the sixth counted boot on, the reminder ends. A
                                 // ShouldRemind value other than 0 or 1 only keeps counting and
                                 // never ends.
                                 if (rebootCount >= 6)
                                 {
                                    _dataHelper.UpdateMonitorStatusStatus("PluginName_MonitorRemindRegister", MonitorEnums.MonitorStatus.FINISHED);

                                     // no matter success or failed, doesn't need to pop out window again, 
                                     _dataHelper.UpdateValue(_monitorName, "ShouldRemind", 0, MonitorEnums.RegistryValueType.DWORD);
                                 }
                             }                             
                         }

                     }
                     catch
                     {
                         return false;
                     }
             }


             return true;
         }

         public override bool StopMonitor()
         {
             return true;
         }

         public override bool UpdateMonitor()
         {
            return true;
         }
        

        /// <summary>
        /// Both click handlers start the main program. The toast handler first sends a notification
        /// click event through SendGAManager.
        /// </summary>
        private void NPI_BalloonClick(object sender, EventArgs e)
        {
            LaunchMain();
        }

        private void NPI_ToastClick(object sender, EventArgs e)
        {
            SendGAManager.Inst.ga_client.SendData(Alririo.CareCenter.ACCUtilities.GADefine.ActionName.Notification, Alririo.CareCenter.ACCUtilities.GADefine.ActionValue.Registration_Click);

            LaunchMain();
        }


        private void LaunchMain()
        {
            if (_targetName != "")
            {
                System.Diagnostics.ProcessStartInfo processStartInfo = new System.Diagnostics.ProcessStartInfo(_targetName);
                // The program is started with the FromNotification argument, and the returned
                // Process is disposed at once.
                processStartInfo.Arguments = "FromNotification";

                using (System.Diagnostics.Process.Start(processStartInfo))
                { }
            }
        }

    }
}
