/*
 * Finds drives to defragment and, on a timer, either defragments them with defrag.exe or notifies
 * the user, recording the run time in the registry. StartMonitor drops drives listed as SSDs,
 * builds the drive text for messages, clears each drive's running flag and, if the last run is a
 * week or more old, starts a short first timer; a session unlock repeats that check. Each tick,
 * TriggerDiskOptimize moves to the long interval and stops or skips on several conditions. It
 * tunes or notifies only when system free space is below NotifyPercent, and otherwise analyses the
 * drives.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Timers;
using MonitorControlLib;
using Alririo.CareCenter.ACCUtilities;
using System.Threading;
using LogDebug;
using Microsoft.Win32;

namespace VellaTo
{
    class MonitorDiskDefragment : IMonitorObject
    {
        private static String _str_SystemDrive = String.Empty;
       
        public Int32 _scanInterval = 7200000;	// (7200*1000).
        public Int32 _firstScanInterval = 600000;	// (600*1000).
        public Int32 _notifyPercent = 10;	
        public string _NotifyInterval_second = "NotifyInterval_second";
        public string _NotifyPercent = "NotifyPercent";
        public string _LastActionTime = "LastActionTime";
        public string _formatString = "yyyyMMddHHmmss";
        private System.Timers.Timer _scanTimer;
        /// <summary>
        /// Drives left after FilterSSD; the message text, the analysis and the defrag all run over
        /// this list.
        /// </summary>
        public List<Alririo.CareCenter.HDDType.MyDiskInfo> _monitorDefragmentList;

        private static String CLASSNAME = "[MonitorDiskDefragment]";
        private static string exeDefrag = "defrag.exe";
        /// <summary>
        /// True while the current timer uses the short first interval; the next tick switches to
        /// the long one.
        /// </summary>
        private bool intervalShort;
        /// <summary>
        /// Created by the first Optimize call and reused for every later drive.
        /// </summary>
        Process myProcess;

        string _NotifyTitle = String.Empty;
        string _NotifyContent = String.Empty;
        string _NotifyAutoPerformanceWarning = String.Empty;
        string _SmartTuneTitle = String.Empty;
        string _SmartTuneLogTitle = String.Empty;
        string _SmartTuneStart = String.Empty;
        string _SmartTuneDone = String.Empty;

        /// <summary>
        /// Drive letters joined by commas, built by ConstructFinishedContent and put into each
        /// message's %drive% token.
        /// </summary>
        string _StringDrives = String.Empty;
        

        public MonitorDiskDefragment()
        {
            LogDebug.Log.i(CLASSNAME + " Start.");

            if (_monitorDefragmentList == null)
                _monitorDefragmentList = new List<Alririo.CareCenter.HDDType.MyDiskInfo>();
            // The list comes from GetDriveInfo; StartMonitor narrows it later with FilterSSD.
            _monitorDefragmentList = SmartTuneUpUtilities.GetDriveInfo();
            // Keeps only the drive letter and colon, so "C:\" becomes "C:".
            _str_SystemDrive = (Path.GetPathRoot(Environment.GetFolderPath(System.Environment.SpecialFolder.System)).Remove(2));

            _NotifyTitle = StringTable.Instance._NotifyTitle;
            _NotifyContent = StringTable.Instance._Notify_DD_fragment;
            _NotifyAutoPerformanceWarning = StringTable.Instance._AutoPerformanceWarning;
            _SmartTuneTitle = StringTable.Instance._SmartTuneTitleWithProductName;
            _SmartTuneLogTitle = StringTable.Instance._SmartTuneTitleWithoutProductName;
            _SmartTuneStart = StringTable.Instance._SmartTune_DD_Start;
            _SmartTuneDone = StringTable.Instance._SmartTune_DD_Done;

            LogDebug.Log.i(CLASSNAME + " End.");
        }

        /// <summary>
        /// Each DiskName is taken as two characters such as "C:", so each adds a letter and a comma
        /// and num counts them; for "C:" and "D:" the text is "C,D," with num 4, and Remove(3)
        /// gives "C,D". Text is added to whatever _StringDrives already holds.
        /// </summary>
        private void ConstructFinishedContent()
        {
            int num = 0;
            foreach (var disk in _monitorDefragmentList)
            {
                _StringDrives += disk.DiskName.Replace(":", ",");
                num += 2;
            }

            // With every drive filtered out there is no comma to cut.
            if (num > 0)
                _StringDrives = _StringDrives.Remove(num - 1);
        }

        /// <summary>
        /// The parameter shadows the field, but StartMonitor passes the field by ref, so assigning
        /// the parameter replaces the field's list.
        /// </summary>
        private void FilterSSD(ref List<Alririo.CareCenter.HDDType.MyDiskInfo> _monitorDefragmentList)
        {
            // SSDList is a comma-separated registry value under this monitor's name; with none
            // set, every drive stays.
            var value = _dataHelper.GetRegistryKeyValue(_monitorName, "SSDList");
            if (value == null)
                return;

            // Any error leaves the list as it was, since it is only replaced after the whole loop.
            try 
            {
                var SSDList=value.ToString().Split(',');
                if (SSDList.Length == 0)
                    return;

                //check
                List<Alririo.CareCenter.HDDType.MyDiskInfo> tempDiskInfo = new List<Alririo.CareCenter.HDDType.MyDiskInfo>();
                foreach (var driver in _monitorDefragmentList)
                {
                    bool isDiskCleanUp = true;
                    for (int i = 0; i < SSDList.Length; i++)
                    {
                        // The match is exact and case-sensitive: with SSDList "C:" and drives C:
                        // and D:, only D: is kept, while "c:" would keep both.
                        if (driver.DiskName.Equals(SSDList[i]))
                            isDiskCleanUp = false;
                    }
                    if (isDiskCleanUp)
                        tempDiskInfo.Add(driver);
                }

                //update mointor
                _monitorDefragmentList = tempDiskInfo;
            }
            catch (Exception e)
            {
                //do nothing
            }
        }

        /// <summary>
        /// On an unlock, restarts the timer on the short interval when the last run is overdue;
        /// every other reason is ignored.
        /// </summary>
        private void OnSessionChange(Microsoft.Win32.SessionSwitchEventArgs e)
        {
            switch (e.Reason)
            {
                case SessionSwitchReason.SessionUnlock:
                    {
                        if (LastActionOver7days())
                            ChangeInterval_Short();
                     }
                    break;
                default:
                    break;

            }
            
        }
       
        public override Boolean UpdateMonitor()
        {
            return true;
        }

        /// <summary>
        /// Always returns true, with errors swallowed. When the last run is not overdue no timer is
        /// created here, and the monitor waits for an unlock that finds it overdue.
        /// </summary>
        public override Boolean StartMonitor()
        {
            try
            {
                FilterSSD(ref _monitorDefragmentList);
                ConstructFinishedContent();

                foreach (var item in _monitorDefragmentList)
                {
                    // Resets each drive's running flag, the one Optimize sets to "true" and
                    // CheckDriveExecuting reads.
                    _dataHelper.UpdateValue(Monitor_daNetLib4.MonitorEnums.MonitorObjectNames.MDiskDefrag.ToString(), item.DiskName, "false");
                }

                if (LastActionOver7days())
                    ChangeInterval_Short();

                // Only a started monitor, with its drive list filtered, checks again on unlock.
                MonitorSystemSessionChange.Instance.AddChangeCallBack(OnSessionChange);
 
            }
            catch (Exception e)
            {
            }
            return true;

        }

        void TriggerDiskOptimize(object sender, ElapsedEventArgs e)
        {
            // The short first interval covers only the first tick; ChangeInterval_Long then stops
            // this timer and starts a new one on the long interval.
            if(intervalShort)
                ChangeInterval_Long();

            // With every drive filtered out the timer stops; only StartMonitor or an overdue
            // unlock create a new one.
            if (_monitorDefragmentList.Count == 0)
            {
                StopMonitor();
                return;
            }


            // A "UIExecuting" flag stops the timer rather than skipping one tick.
            if (IsUIExecuting())
            {
                StopMonitor();
                return;
            }

            //full screen
            if (FullScreenDetector.CFullScreenDetector.Instance.CurrentAppFullScreenOnMainDisplay())
                return;

            //no more monitor while system is under extreme loading
            if (!IsTestMode() && DetectIdle.Inst.GetSysLoadingStatus() == Monitor_daNetLib4.MonitorEnums.SystemLoadingStatus.EXTREME_LOADING)
                return;

            // Only when system free space is below NotifyPercent does this tick tune or notify;
            // otherwise it analyses the drives and waits for the next tick.
            bool isSystemSpaceLessThanValue = false;
            if (IsSystemSpaceLessThanValue())
                isSystemSpaceLessThanValue = true;
            
            // IsNeedOptimize runs defrag.exe /A on every drive and waits for each to finish.
            if (!isSystemSpaceLessThanValue)
                IsNeedOptimize(_monitorDefragmentList); 

            if (!isSystemSpaceLessThanValue)
                return;

            // Before a tune or notification, the monitor stops until it is restarted, so a tick
            // while the drives are tuned starts no second run.
            StopMonitor();
            // Smart tune mode takes precedence over notify mode; with neither set nothing is
            // shown, though the timer is already stopped.
            if (IsSmartTuneMode())
                SmartTuneOnly();
            else if (IsNotifyMode())
                NotifyOnly();
         }


        /// <summary>
        /// The run time is recorded first, so LastActionOver7days counts from this notification.
        /// </summary>
        private void NotifyOnly()
        {
            WriteLastRunTime(DateTime.Now);

            // %drive% becomes the text ConstructFinishedContent built, for example "C,D".
            var _notifyContent = _NotifyContent.Replace("%drive%", _StringDrives);
            NamePipeManagement.Instance.showNotify(_NotifyTitle, _notifyContent);
            Alririo.CareCenter.ACCNotifyShow.LogHistory.In(_NotifyAutoPerformanceWarning, _notifyContent, "TuneUp", true, Alririo.CareCenter.ACCNotifyShow.LogHistory.iconImg.TUP);
            MonitorPlugin._ga.SendData(GADefine.ActionName.Disk_Defragment, GADefine.ActionValue.Disk_Defragment_Toast);
        }

        /// <summary>
        /// Runs on the timer's thread and blocks until every drive has been defragmented in list
        /// order, with a start and a finish notification around that.
        /// </summary>
        private void SmartTuneOnly()
        {
            var _startContent = _SmartTuneStart.Replace("%drive%", _StringDrives);
            NamePipeManagement.Instance.showNotify(_SmartTuneTitle, _startContent);
            MonitorPlugin._ga.SendData(GADefine.ActionName.Disk_Defragment, GADefine.ActionValue.Smart_Disk_Defragment_Toast);

            // The time is written before defragmenting, so a failed or cut-short run still counts
            // as the last run.
            WriteLastRunTime(DateTime.Now);
            foreach (var disk in _monitorDefragmentList)
            {
                Optimize(disk.DiskName);
            }

            var _finishedContent = _SmartTuneDone.Replace("%drive%", _StringDrives);
            NamePipeManagement.Instance.showNotify(_SmartTuneTitle, _finishedContent);
            Alririo.CareCenter.ACCNotifyShow.LogHistory.In(_SmartTuneLogTitle, _finishedContent, "TuneUp", true, Alririo.CareCenter.ACCNotifyShow.LogHistory.iconImg.TUP);
            MonitorPlugin._ga.SendData(GADefine.ActionName.Disk_Defragment, GADefine.ActionValue.Smart_Disk_Defragment_Toast);
        }

        

        /// <summary>
        /// A missing NotifyPercent gives false; against 10, 8% free gives true and 10% gives false.
        /// </summary>
        private bool IsSystemSpaceLessThanValue()
        {
            bool isLessThanValue = false;

            int freeSpacePercent = SmartTuneUpUtilities.GetSystemFreeSpacePercent();

            object value = null;
            _valueLists.TryGetValue(_NotifyPercent, out value);

            if (value != null && freeSpacePercent < (int)value)
            {
                isLessThanValue = true;
            }

            return isLessThanValue;
        }

        /// <summary>
        /// The "UIExecuting" value is compared case-insensitively, so "True" counts as well.
        /// </summary>
        private bool IsUIExecuting()
        {
            bool isUIExecuting = false;
            var value = (String)_dataHelper.GetRegistryKeyValue(Monitor_daNetLib4.MonitorEnums.MonitorObjectNames.MDiskDefrag.ToString(), "UIExecuting");
            if (value != null && value.ToString().ToLower().Equals("true"))
            {
                isUIExecuting = true;
            }
            return isUIExecuting;
        }
        
        /// <summary>
        /// Replaces the timer with one on the stored interval in milliseconds (default 7200000, two
        /// hours), or 900000, fifteen minutes, in test mode. A stored value overwrites
        /// _scanInterval, so it stays in effect afterwards.
        /// </summary>
        public void ChangeInterval_Long()
        {
            StopMonitor();
            object value = null;
            _valueLists.TryGetValue(_NotifyInterval_second, out value);
            if (value != null)
                _scanInterval = (int)value;
                        
            intervalShort = false;
            if (IsTestMode())
            {
                _scanInterval = 900000; //15 minutes.
            }
            _scanTimer = new System.Timers.Timer(_scanInterval);
            _scanTimer.Elapsed -= TriggerDiskOptimize;
            _scanTimer.Elapsed += TriggerDiskOptimize;
            _scanTimer.Start();
              
        }

        /// <summary>
        /// Replaces the timer with one on _firstScanInterval, 600000 ms or ten minutes. In test
        /// mode the field is set to 60000 and keeps that value afterwards.
        /// </summary>
        public void ChangeInterval_Short()
        {
            StopMonitor();
            intervalShort = true;

            if (IsTestMode())
                _firstScanInterval = 60000;     //1 minute.

            _scanTimer = new System.Timers.Timer(_firstScanInterval);
            _scanTimer.Elapsed -= TriggerDiskOptimize;
            _scanTimer.Elapsed += TriggerDiskOptimize;
            _scanTimer.Start();
        
        }

        /// <summary>
        /// Compares now with the last run plus seven days, or plus one hour in test mode; equal
        /// counts as overdue. With no stored time the last run is DateTime.MinValue, so a first
        /// start is always overdue.
        /// </summary>
        private bool LastActionOver7days()
        {
            bool overdue = false;
          
            DateTime now = DateTime.Now;
            DateTime lastActionTime=GetLastRunTime().AddDays(7);

            if (IsTestMode())
                lastActionTime = GetLastRunTime().AddHours(1);


            if(DateTime.Compare(now, lastActionTime)>=0)
                overdue = true;

            return overdue;
        }

        /// <summary>
        /// Reads the "LastActionTime" text in yyyyMMddHHmmss form; ParseExact throws on text in any
        /// other form.
        /// </summary>
        private DateTime GetLastRunTime()
        {
            DateTime _LastActionTime = new DateTime();
            var _time = (String)_dataHelper.GetRegistryKeyValue(_monitorName.ToString(), this._LastActionTime);
            if (_time != null)
                _LastActionTime = DateTime.ParseExact(_time.ToString(), _formatString, System.Globalization.CultureInfo.InvariantCulture);

            return _LastActionTime;
        }

        private void WriteLastRunTime(DateTime _time)
        {
            // Written with the invariant calendar, as it is read back.
            String st = _time.ToString(_formatString, System.Globalization.CultureInfo.InvariantCulture);
            _dataHelper.UpdateValue(_monitorName, _LastActionTime, st);
         }

        #region override
        /// <summary>
        /// The null check covers a start that was not overdue, where no timer has been created yet.
        /// </summary>
        public override Boolean StopMonitor()
        {
            if (_scanTimer != null)
            {
                _scanTimer.Elapsed -= TriggerDiskOptimize;
                _scanTimer.Stop();
            }
            return true;
        }
        #endregion
        
        /// <summary>
        /// Optimize a drive position for example C:
        /// </summary>
        public void Optimize(String drive)
        {
            try
            {
                ProcessStartInfo psInfo = new ProcessStartInfo(exeDefrag);
                psInfo.Arguments = drive;

                if(myProcess==null)
                    myProcess=new Process();
                myProcess.StartInfo = psInfo;
                myProcess.StartInfo.CreateNoWindow = true;
                myProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;

                // DiskStatus_forUI is filled field by field without new, so it is a struct; each
                // status goes to the UI in a one-item list.
                ACCPipes.DiskStatus_forUI diskDefragStatus;
                diskDefragStatus._diskName = drive;
                diskDefragStatus._status = Alririo.CareCenter.HDDType.DefragStatus.Defraging.ToString();
                List<Object> diskinfoList = new List<Object>();
                diskinfoList.Add(diskDefragStatus);
                
                // The drive's flag stays "true" for the whole run and is what CheckDriveExecuting
                // reads.
                _dataHelper.UpdateValue(Monitor_daNetLib4.MonitorEnums.MonitorObjectNames.MDiskDefrag.ToString(), drive, "true");

                //write start detecting time.
                MonitorIsRunning(diskinfoList);

                // A defrag that fails to start or to end still goes on to clear the drive's flag
                // and tell the UI that it has finished.
                try
                {
                    myProcess.Start();

                    // Blocks until defrag.exe exits, so drives are handled one at a time.
                    myProcess.WaitForExit();
                }
                catch (Exception)
                {
                }

                 //write stop detecting time.
                ACCPipes.DiskStatus_forUI diskDefragStatus2;
                diskDefragStatus2._diskName = drive;
                diskDefragStatus2._status = Alririo.CareCenter.HDDType.DefragStatus.Finish.ToString();
                List<Object> diskinfoList2 = new List<Object>();
                diskinfoList2.Add(diskDefragStatus2);

                _dataHelper.UpdateValue(Monitor_daNetLib4.MonitorEnums.MonitorObjectNames.MDiskDefrag.ToString(), drive, "false");
                Thread.Sleep(3000);
                MonitorIsNotRunning(diskinfoList2);
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// Analyses each drive, then reads its fragmented space; a value above 10, such as 11,
        /// marks optimizing as needed, while exactly 10 does not. Every drive is analysed even
        /// after one qualifies.
        /// </summary>
        private bool IsNeedOptimize(List<Alririo.CareCenter.HDDType.MyDiskInfo> _monitorDefragmentList)
        {
            bool isNeedOptimize = false;
            foreach (var driver in _monitorDefragmentList)
            {
                Analyze(driver);
                int needOptimize = GetFragmentSpace(driver);
                if (needOptimize > 10)
                {
                    isNeedOptimize = true;
                }
            }
            return isNeedOptimize;
        }

        /// <summary>
        /// Analyze a single drive to optimize status
        /// </summary>
        public static void Analyze(Alririo.CareCenter.HDDType.MyDiskInfo drive)
        {
            try
            {
                // /A makes defrag.exe only analyse the drive, for example "C: /A"; any failure to
                // start is swallowed.
                string arguments = drive.DiskName + " /A";
                ProcessStartInfo psInfo = new ProcessStartInfo(exeDefrag);
                psInfo.Arguments = arguments;

                using (Process process = new Process())
                {
                    process.StartInfo = psInfo;
                    process.StartInfo.CreateNoWindow = true;
                    process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;

                    process.Start();

                    process.WaitForExit();
                }   
            }
            catch (Exception e)
            {
            }
        }


        #region help method
        /// <summary>
        /// Reads FragmentedSpace under the drive's VolumeID in HKLM; a missing key, a negative
        /// value or any read or cast error yields 0.
        /// </summary>
        private int GetFragmentSpace(Alririo.CareCenter.HDDType.MyDiskInfo driver)
        {
            int fragmentedSpace = 0;
           
            string volumeId = driver.VolumeID;
            string regkey = @"SOFTWARE\Microsoft\Dfrg\Statistics\" + volumeId;
            try
            {
                using (RegistryKey rkey = Registry.LocalMachine.OpenSubKey(regkey))
                {
                    if (rkey != null)
                    {
                        Int32 frag = (Int32)rkey.GetValue("FragmentedSpace");

                        if (frag >= 0)
                            fragmentedSpace = frag;
                    }

                }
            }
            catch (Exception e)
            {
            }
            return fragmentedSpace;
        }

        /// <summary>
        /// Matches "true" exactly and case-sensitively, unlike IsUIExecuting.
        /// </summary>
        private bool CheckDriveExecuting(string _driveName)
        {
            bool isExecuting = false;
            var value = (String)_dataHelper.GetRegistryKeyValue(Monitor_daNetLib4.MonitorEnums.MonitorObjectNames.MDiskDefrag.ToString(), _driveName);
            if (value != null && value.ToString().Equals("true"))
            {
                isExecuting = true;
            }

            return isExecuting;
        }
        #endregion


        #region event

        /// <summary>
        /// Each click handler sends its analytics action, notify or smart tune, before LaunchMain.
        /// </summary>
        void Notify_BalloonClick(object sender, EventArgs e)
        {
            MonitorPlugin._ga.SendData(GADefine.ActionName.Disk_Defragment, GADefine.ActionValue.Disk_Defragment_Click);
            LaunchMain();
        }

        void Notify_ToastClick(object sender, EventArgs e)
        {
            MonitorPlugin._ga.SendData(GADefine.ActionName.Disk_Defragment, GADefine.ActionValue.Disk_Defragment_Click);
            LaunchMain();
        }

        void Smart_BalloonClick(object sender, EventArgs e)
        {
            MonitorPlugin._ga.SendData(GADefine.ActionName.Disk_Defragment, GADefine.ActionValue.Smart_Disk_Defragment_Click);
            LaunchMain();
        }

        void Smart_ToastClick(object sender, EventArgs e)
        {
            MonitorPlugin._ga.SendData(GADefine.ActionName.Disk_Defragment, GADefine.ActionValue.Smart_Disk_Defragment_Click);
            LaunchMain();
        }
        #endregion



    }
}
