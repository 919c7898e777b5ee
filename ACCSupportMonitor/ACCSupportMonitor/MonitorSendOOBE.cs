/*
 * Sends the out-of-box registration once and leaves marker files so that later starts skip it.
 * StartMonitor marks the monitor FINISHED when the no-need marker exists and otherwise calls
 * SendData. SendData creates the folders, copies the OOBE files from System32 into ProgramData
 * and, when a network and all required files are present, calls WS_GREGV2_OOBE. The no-need marker
 * is written after a successful call, when the AE marker exists, or when files are missing and
 * neither metadata registry key exists. A failed send, a missing network, or a present metadata
 * key leaves the marker absent, so the next start tries again.
 */
using System;
using System.IO;
using MonitorControlLib;
using Monitor_daNetLib4;
using Alririo.CareCenter.ACCUtilities;
using CommLib;
using System.Security.Principal;
using Microsoft.Win32;
using System.Runtime.InteropServices;

namespace ACCSupportMonitor
{
     class MonitorSendOOBE : IMonitorObject
    {
         /// <summary>
         /// The marker that ends the work: SendData creates it, and StartMonitor checks it.
         /// </summary>
         private string _NoNeedSendOOBEPath = CommDef._NoNeedSendOOBEFile;
        /// <summary>
        /// Win32 calls that turn file system redirection off and back on for the calling thread.
        /// InitialOOBEData uses them as a pair.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CallingConvention = CallingConvention.Winapi)]
        public static extern bool Wow64DisableWow64FsRedirection(ref IntPtr ptr);
        [DllImport("kernel32.dll", SetLastError = true, CallingConvention = CallingConvention.Winapi)]
        public static extern bool Wow64EnableWow64FsRedirection(ref IntPtr ptr);
        public override bool StartMonitor()
        {
            try
            {
                if (!File.Exists(_NoNeedSendOOBEPath))
                {
                    SendData();
                    
                }
                else 
                {
                    // With the marker present, the monitor is marked FINISHED under the name
                    // MonitorPlugin gave it.
                    _dataHelper.UpdateMonitorStatusStatus("PluginName_MonitorOOBE", Monitor_daNetLib4.MonitorEnums.MonitorStatus.FINISHED);
                }

            }
            catch
            {
                // Any exception that escapes SendData returns false, though SendData catches most
                // of its own errors.
                return false;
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
        public void SendData()
        {
            // The marker is checked again so that a direct call also stops after a success.
            if (!File.Exists(CommDef._NoNeedSendOOBEFile))
            {
                 // Folders are created first; then InitialOOBEData copies in the files that the
                 // checks below look for.
                 InitialFolder();
                 InitialOOBEData();
                if (!File.Exists(CommDef._AE_NoNeedSendOOBEFile))
                {
                    // Without a network nothing is written, so the next start tries again.
                    if (Tools.NetworkExist())
                    {
                        String RecordDateFile = CommDef._OOBE_Timestamp_InProgramData;
                        String UserChoiceFile = CommDef._OOBE_Userchoices_InProgramData;
                        String CheckBoxFile = CommDef._OOBE_Checkbox_InProgramData;
                        String UserDataFile = CommDef._OOBE_Userdata_InProgramData;
                        String SessionKeyFile = CommDef._OOBE_SessionKey_InProgramData;

                        // Sending needs the session key, the timestamp, the user data, and at
                        // least one of the user choices or checkbox files.
                        if (File.Exists(SessionKeyFile) && File.Exists(RecordDateFile))
                        {
                            if (File.Exists(UserChoiceFile) || File.Exists(CheckBoxFile))
                            {
                                if (File.Exists(UserDataFile))
                                {
                                    try
                                    {
                                        AlririoRegistrationUnitFunc registration = new AlririoRegistrationUnitFunc();

                                        {

                                            if (registration.WS_GREGV2_OOBE())
                                            {
                                                // The markers are created and their handles are
                                                // disposed at once.
                                                using (File.Create(CommDef._NoNeedSendOOBEFile))
                                                { }

                                                // The AE marker is written only when the AE folder
                                                // exists.
                                                if (Directory.Exists(CommDef._AESpace))
                                                {
                                                    using (File.Create(CommDef._AE_NoNeedSendOOBEFile))
                                                    { }
                                                }
                                            }
                                        }
                                    }
                                    catch (Exception ewe)
                                    {
                                        // The error is discarded, and since no marker was written
                                        // the next start retries.
                                        ewe.ToString();
                                    }

                                    // Every send attempt returns here, so the registry check below
                                    // runs only when a required file is missing.
                                    return;
                                }
                            }
                        }

                        bool isUpgrade = false;
                        try
                        {
                            // The 32-bit view path is tried first, then the native one. If either
                            // key exists, the method returns without writing a marker.
                            RegistryKey metadataKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Wow6432Node\OEM\Metadata");
                            if (metadataKey != null)
                            {
                                isUpgrade = true;
                            }
                            else
                            {
                                metadataKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\OEM\Metadata");
                                if (metadataKey != null)
                                {
                                    isUpgrade = true;
                                }
                            }

                            if (isUpgrade)
                            {
                                return;
                            }
                            else
                            {
                                // With files missing and no metadata key, the marker is written,
                                // and later starts only mark the monitor FINISHED.
                                using (File.Create(CommDef._NoNeedSendOOBEFile))
                                { }
                            }
                        }
                        catch (Exception ewe)
                        {

                        }
                    }
                }
                else
                {
                    // An existing AE marker leads straight to the main marker, and nothing is
                    // sent.
                    using (File.Create(CommDef._NoNeedSendOOBEFile))
                    { }
                }
            }
            
            return;
        }

        private void InitialOOBEData()
        {
            try
            {
                // Holds the redirection state from the disable call, which is passed back to
                // re-enable redirection.
                IntPtr pValue = new IntPtr();
                // A 32-bit process on 64-bit Windows would be sent to SysWOW64. Disabling
                // redirection makes it read the real System32 files; no other process is
                // redirected.
                bool isWow64 = Environment.Is64BitOperatingSystem && !Environment.Is64BitProcess;
                if (isWow64)
                    Wow64DisableWow64FsRedirection(ref pValue);
                try
                {
                    if (File.Exists(CommDef._OOBE_Userchoices_InSystem32))
                    {
                        // Each start copies the files that are there, over the copies of an
                        // earlier start, so a file missing at the first start is sent later.
                        File.Copy(CommDef._OOBE_Userchoices_InSystem32, CommDef._OOBE_Userchoices_InProgramData, true);
                    }

                    if (File.Exists(CommDef._OOBE_Checkbox_InSystem32))
                    {
                        File.Copy(CommDef._OOBE_Checkbox_InSystem32, CommDef._OOBE_Checkbox_InProgramData, true);
                    }

                    if (File.Exists(CommDef._OOBE_Userdata_InSystem32))
                    {
                        File.Copy(CommDef._OOBE_Userdata_InSystem32, CommDef._OOBE_Userdata_InProgramData, true);
                    }

                    if (File.Exists(CommDef._OOBE_SessionKey_InSystem32))
                    {
                        File.Copy(CommDef._OOBE_SessionKey_InSystem32, CommDef._OOBE_SessionKey_InProgramData, true);
                    }
                    // The timestamp file is created only when it is absent, so its creation time
                    // keeps the first run's date for use as the first boot date.
                    if (!File.Exists(CommDef._OOBE_Timestamp_InProgramData))
                    {
                        using (File.Create(CommDef._OOBE_Timestamp_InProgramData))
                        { }
                    }
                }
                finally
                {
                    // The finally block restores redirection even when a copy throws, and the
                    // outer catch then ignores the error.
                    if (isWow64)
                        Wow64EnableWow64FsRedirection(ref pValue);
                }
            }
            catch (Exception)
            { }
        }
        /// <summary>
        /// Creates the OEM folder, the registration folder and the region folder under their
        /// CommDef paths when they are missing. Any failure is ignored.
        /// </summary>
        private void InitialFolder()
        {
            try
            {
                if (!System.IO.Directory.Exists(CommDef._ProgramDataPath + @"\OEM"))
                {
                    System.IO.Directory.CreateDirectory(CommDef._ProgramDataPath + @"\OEM");
                }

                if (!System.IO.Directory.Exists(CommDef._ProgramDataRegistrationPath))
                {
                    System.IO.Directory.CreateDirectory(CommDef._ProgramDataRegistrationPath);
                }

                if (!System.IO.Directory.Exists(CommDef._GeographicRegionPath))
                {
                    System.IO.Directory.CreateDirectory(CommDef._GeographicRegionPath);
                }
            }
            catch (Exception)
            {
                
            }
        }

        

    }
}
