/*
 * Watches free disk space on a timer, as reported by SmartTuneUpUtilities. When the percentage
 * falls below a threshold, it shows a notice or runs the enabled CleanJunkFileManager cleanups and
 * reports the bytes found. StartMonitor arms a short first timer, and its first tick switches to
 * the long repeating interval. Each tick returns early while a job is running, within 24 hours of
 * the last recorded action, or while a full-screen app is on the main display. Both the notice and
 * the cleanup write the action time to the registry as LastActionTime, so the next run waits a
 * full day.
 */
using System;
using System.Timers;
using System.Globalization;
using System.Threading;
using LogDebug;
using MonitorDataHelper;
using MonitorControlLib;
using Monitor_daNetLib4;
using Alririo.CareCenter.ACCUtilities;
using System.Security;
using System.IO;
using System.Runtime.InteropServices;
using FullScreenDetector;
using Alririo.CareCenter.ACCNotifyShow;

namespace VellaTo
{
    using Monitor_daNetLib4;

    class MonitorDeleteJunkFiles : IMonitorObject
    {

        // data member
        private static string _str_SystemDrive = string.Empty;
        private static string CLASSNAME = "[MonitorDeleteJunkFiles]";

        /// <summary>
        /// Timer intervals are in milliseconds: 7,200,000 ms is two hours between scans, and the
        /// first scan fires 300,000 ms after StartMonitor. A free-space percentage below
        /// _notifyPercent triggers action.
        /// </summary>
        public int _scanInterval = 7200000; // 2 hours
        public int _firstScanInterval = 5 * 60 * 1000; // 5 mins after boot
        public int _notifyPercent = 10;

        private System.Timers.Timer _scanTimer;
        private bool intervalShort;
        private bool _mylock = false;
        /// <summary>
        /// Key names for values read from _valueLists and from the monitor's registry values. The
        /// NotifyInterval_second number is handed to the Timer unchanged, and the Timer reads it as
        /// milliseconds.
        /// </summary>
        public string _NotifyInterval_second = "NotifyInterval_second";
        public string _NotifyPercent = "NotifyPercent";

        public string _CleanRecycleBin = "CleanRecycleBin";
        public string _CleanTempFolder = "CleanTempFolder";
        public string _CleanBrowserCache = "CleanBrowserCache";

        public string _LastActionTime = "LastActionTime";
        /// <summary>
        /// LastActionTime is written as 14 digits, year first down to seconds, and parsed back with
        /// the same pattern and the invariant culture.
        /// </summary>
        public string _formatString = "yyyyMMddHHmmss";

        /// <summary>
        /// Texts loaded once from StringTable in the constructor; their %THRESHOLD%, %destination%
        /// and %SIZE% placeholders are filled when a notice is shown.
        /// </summary>
        string _NotifyTitle = string.Empty;
        string _NotifyContent = string.Empty;
        string _NotifyAutoPerformanceWarning = string.Empty;

        string _SmartTuneTitle = string.Empty;
        string _SmartTuneLogTitle = string.Empty;
        string _SmartTuneStart = string.Empty;
        string _SmartTuneDone = string.Empty;

        string _SmartTune_DJFRecyclebin = string.Empty;
        string _SmartTune_DJFBrowserCache = string.Empty;
        string _SmartTune_DJFTemporaryFile = string.Empty;

        public MonitorDeleteJunkFiles()
        {
            LogDebug.Log.i(CLASSNAME + " Start.");
            // Root of the path holding the system folder, such as C:\.
            _str_SystemDrive = System.IO.Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.System));

            _NotifyTitle = StringTable.Instance._NotifyTitle;
            _NotifyAutoPerformanceWarning = StringTable.Instance._AutoPerformanceWarning;
            _NotifyContent = StringTable.Instance._Notify_DJFLackSpace;

            _SmartTuneTitle = StringTable.Instance._SmartTuneTitleWithProductName;
            _SmartTuneLogTitle = StringTable.Instance._SmartTuneTitleWithoutProductName;
            _SmartTuneStart = StringTable.Instance._SmartTune_DJFStart;
            _SmartTuneDone = StringTable.Instance._SmartTune_DJFDone;

            _SmartTune_DJFRecyclebin = StringTable.Instance._SmartTune_DJFRecyclebin;
            _SmartTune_DJFBrowserCache = StringTable.Instance._SmartTune_DJFBrowserCache;
            _SmartTune_DJFTemporaryFile = StringTable.Instance._SmartTune_DJFTemporaryFile;

            LogDebug.Log.i(CLASSNAME + " End.");
        }

        /// <summary>
        /// Returns true without doing anything; the timer ticks drive all the work.
        /// </summary>
        public override bool UpdateMonitor()
        {
            return true;
        }


        /// <summary>
        /// Stops any running timer, then arms a repeating timer at the long interval. The interval
        /// comes from _valueLists when present, or 300,000 ms in test mode. Clearing intervalShort
        /// tells CountingSpacePercent not to switch again.
        /// </summary>
        public void ChangeInterval_Long()
        {
            StopMonitor();

            // Init Interval: read here, from the values the host handed the monitor.
            object savedVal = null;
            _valueLists.TryGetValue(_NotifyInterval_second, out savedVal);
            if (savedVal != null)
            {
                _scanInterval = (int)savedVal;
            }

            if (IsTestMode())
                _scanInterval = 300000;

            _scanTimer = new System.Timers.Timer(_scanInterval);
            _scanTimer.Elapsed -= new ElapsedEventHandler(CountingSpacePercent);
            _scanTimer.Elapsed += new ElapsedEventHandler(CountingSpacePercent);
            _scanTimer.Start();
            intervalShort = false;
        }
        /// <summary>
        /// Arms the timer at _firstScanInterval, which test mode sets to 5 seconds. intervalShort
        /// set to true makes the first tick call ChangeInterval_Long, so the short delay is used
        /// only once.
        /// </summary>
        public void ChangeInterval_Short()
        {
            StopMonitor();

            if (IsTestMode())
                _firstScanInterval = 5 * 1000;

            _scanTimer = new System.Timers.Timer(_firstScanInterval);
            _scanTimer.Elapsed -= new ElapsedEventHandler(CountingSpacePercent);
            _scanTimer.Elapsed += new ElapsedEventHandler(CountingSpacePercent);
            _scanTimer.Start();
            intervalShort = true;
        }

        public override bool StartMonitor()
        {
            // Start Monitor
            ChangeInterval_Short();
            
            LogDebug.Log.i("[MonitorDeleteJunkFiles] StartMonitor");

            return true;
        }

        /// <summary>
        /// Does nothing when no timer exists yet. Removing a newly built delegate works because
        /// delegates compare by target and method.
        /// </summary>
        public override bool StopMonitor()
        {
            // Stop Monitor
            if (_scanTimer != null)
            {
                _scanTimer.Elapsed -= new ElapsedEventHandler(CountingSpacePercent);
                _scanTimer.Stop();
            }
            return true;
        }

        /// <summary>
        /// True once 24 hours, or 1 hour in test mode, have passed since the last recorded action;
        /// exactly the limit counts as over. An action at 08:00 allows the next one from 08:00 the
        /// following day, and a tick at 07:59 gets false. With no stored time, GetLastRunTime gives
        /// the start of year 1, so the first run passes.
        /// </summary>
        private bool LastActionOver24Hrs()
        {
            bool overit = false;

            System.DateTime nowTime = System.DateTime.Now;
            System.DateTime lastRun = GetLastRunTime().AddHours(24);

            if (IsTestMode())
                lastRun = GetLastRunTime().AddHours(1);
              
            if (DateTime.Compare(nowTime, lastRun) >= 0) 
                overit = true;

            return overit;
        }

        private DateTime GetLastRunTime()
        {
            DateTime dLastTime = new DateTime();
            
            object timeString = (string)_dataHelper.GetRegistryKeyValue(_monitorName.ToString(), _LastActionTime);            
            if (timeString != null)
            {
                dLastTime = DateTime.ParseExact(timeString.ToString(), _formatString, CultureInfo.InvariantCulture);
            }
            return dLastTime;
        }

        private void WriteLastRunTime(System.DateTime _time)
        {
            // Written with the invariant calendar, as it is read back.
            string timeString = _time.ToString(_formatString, CultureInfo.InvariantCulture);

            _dataHelper.UpdateValue(_monitorName, _LastActionTime, timeString);
            return;
        }

        /// <summary>
        /// Tick handler. The checks run in order: running job, interval switch, 24-hour gate,
        /// full-screen check, then the free-space threshold, which is read again from _valueLists
        /// on each tick.
        /// </summary>
        private void CountingSpacePercent(object sender, ElapsedEventArgs e)
        {
            // avoid last job not yet finish, but arrived next tick.            
            if (_mylock)
                return;

            // The first tick replaces the short timer with the long one before any other check, so
            // the switch happens even when this tick then returns early.
            if (intervalShort == true)
            {
                ChangeInterval_Long();
            }
            if (!LastActionOver24Hrs())
            {
                return;
            }
            // A full-screen app skips this tick without a notice or cleanup; a later tick tries
            // again.
            if (CFullScreenDetector.Instance.CurrentAppFullScreenOnMainDisplay())
            {
                return;
            }
                        
            int iPercent = SmartTuneUpUtilities.GetSystemFreeSpacePercent();

            //check _notify
            object savedVal = null;
            _valueLists.TryGetValue(_NotifyPercent, out savedVal);
            if (savedVal != null)
            {
                _notifyPercent = (int)savedVal;
            }

            // A notice or a clean that throws must not leave the monitor locked for good.
            try
            {
            // With 8% free and the default threshold of 10, the notice or cleanup runs; at exactly
            // 10% free it does not.
            if (iPercent < _notifyPercent)
            {
                // The notice alone is shown only in notify mode with smart-tune mode off; with
                // both on, only the smart-tune path runs.
                if (IsNotifyMode() && !IsSmartTuneMode())
                {
                    NotifyOnly();
                }

                // Skip the automatic cleanup while the system is sleeping.
                if (!IsTestMode() && DetectIdle.Inst.GetSysLoadingStatus() == MonitorEnums.SystemLoadingStatus.Sleeping)
                {
                    return;
                }

                if (IsSmartTuneMode())
                {
                    SmartTuneOnly();
                }
            }
            }
            finally
            {
                _mylock = false;
            }
        }
        /// <summary>
        /// Fills in the threshold, so 10 becomes "10%", then shows the notice and records now as
        /// the last action, so the next notice waits 24 hours.
        /// </summary>
        private void NotifyOnly()
        {
            _mylock = true;

            string contentString = _NotifyContent.Replace("%THRESHOLD%", _notifyPercent.ToString()+"%");
            NamePipeManagement.Instance.showNotify(_NotifyTitle, contentString);

            WriteLastRunTime(DateTime.Now);

            MonitorPlugin._ga.SendData(GADefine.ActionName.Tune_up, GADefine.ActionValue.Delete_junk_files_Toast);

            LogHistory.In(_NotifyAutoPerformanceWarning, contentString, "TuneUp", true, LogHistory.iconImg.Performance);

            _mylock = false;
        }
        /// <summary>
        /// Announces which cleanups are enabled and records the action time before cleaning. Then,
        /// for each enabled cleanup, it measures the size first and cleans second, because the size
        /// is read from what is still on disk.
        /// </summary>
        private void SmartTuneOnly()
        {
            _mylock = true;

            string contentString = _SmartTuneStart.Replace("%THRESHOLD%", _notifyPercent.ToString() + "%");
            string spaceString = string.Empty;
            // The announced list follows the order browser cache, recycle bin, temporary files.
            // With only the first two enabled, it reads as the cache text, ", ", the bin text, ",
            // " with the last separator kept.
            if (checkCleanBrowserCache())
            {
                spaceString += _SmartTune_DJFBrowserCache + ", ";
            }
            if (checkCleanRecycleBin())
            {
                spaceString += _SmartTune_DJFRecyclebin + ", ";
            }
            if (checkCleanTempFolder())
            {
                spaceString += _SmartTune_DJFTemporaryFile + " ";
            }

            contentString = contentString.Replace("%destination%", spaceString);

            NamePipeManagement.Instance.showNotify(_SmartTuneTitle, contentString);

            MonitorPlugin._ga.SendData(GADefine.ActionName.Tune_up, GADefine.ActionValue.Smart_Delete_junk_files_Toast);

            MonitorIsRunning();
            WriteLastRunTime(DateTime.Now);
            
            long totalCleanSize = 0;

            // Cleaning runs in the order recycle bin, temp folder, browser cache, and each option
            // is read again from the registry.
            if (checkCleanRecycleBin())
            {
                totalCleanSize += CleanJunkFileManager.Instance.GetRecycleBinSize();
                CleanJunkFileManager.Instance.CleanRecycleBin();
            }

            if (checkCleanTempFolder())
            {
                totalCleanSize += CleanJunkFileManager.Instance.GetTempFileSize();
                CleanJunkFileManager.Instance.CleanTempFolder();
            }

            if (checkCleanBrowserCache())
            {
                totalCleanSize += CleanJunkFileManager.Instance.GetBrowserCacheSize();
                CleanJunkFileManager.Instance.ClearBrowserCache();
            }


            Thread.Sleep(3000);

            MonitorIsNotRunning();

            // totalCleanSize holds the bytes measured before cleaning, not a count of what was
            // removed. ConvertSizePresent turns it into a number and unit for the %SIZE%
            // placeholder.
            SizePresent sizePre = SmartTuneUpUtilities.ConvertSizePresent(totalCleanSize, 2);
            string szCachedSize = sizePre.Size.ToString() + sizePre.Unit;

            string doneString = _SmartTuneDone.Replace("%SIZE%", szCachedSize);

            NamePipeManagement.Instance.showNotify(_SmartTuneTitle, doneString);

            LogHistory.In(_SmartTuneLogTitle, doneString, "TuneUp", true, LogHistory.iconImg.Performance);

            MonitorPlugin._ga.SendData(GADefine.ActionName.Tune_up, GADefine.ActionValue.Smart_Delete_junk_files_Toast);

            _mylock = false;
        }

        /// <summary>
        /// True only when the CleanRecycleBin value equals the text of MonitorStatus.ENABLE
        /// exactly, case included. A missing value gives false, and so does any exception, such as
        /// a non-string value failing the cast.
        /// </summary>
        private bool checkCleanRecycleBin()
        {
            bool bRet = false;
            try
            {
                object savedVal;
                savedVal = (string)_dataHelper.GetRegistryKeyValue(_monitorName.ToString(), _CleanRecycleBin);
                if (savedVal != null)
                {
                    if (savedVal.ToString().Equals((MonitorEnums.MonitorStatus.ENABLE.ToString())))
                    {
                        bRet = true;
                    }
                }
            }
            catch (Exception)
            {
            }
            return bRet;
        }

        /// <summary>
        /// Same rule as checkCleanRecycleBin, applied to the CleanTempFolder value.
        /// </summary>
        private bool checkCleanTempFolder()
        {
            bool bRet = false;
            try
            {
                object savedVal;
                savedVal = (string)_dataHelper.GetRegistryKeyValue(_monitorName.ToString(), _CleanTempFolder);
                if (savedVal != null)
                {
                    if (savedVal.ToString().Equals((MonitorEnums.MonitorStatus.ENABLE.ToString())))
                    {
                        bRet = true;
                    }
                }
            }
            catch (Exception)
            {
            }
            return bRet;
        }


        /// <summary>
        /// Same rule as checkCleanRecycleBin, applied to the CleanBrowserCache value.
        /// </summary>
        private bool checkCleanBrowserCache()
        {
            bool bRet = false;
            try
            {
                object savedVal;
                savedVal = (string)_dataHelper.GetRegistryKeyValue(_monitorName.ToString(), _CleanBrowserCache);
                if (savedVal != null)
                {
                    if (savedVal.ToString().Equals((MonitorEnums.MonitorStatus.ENABLE.ToString())))
                    {
                        bRet = true;
                    }
                }
            }
            catch (Exception)
            {
            }
            return bRet;
        }

        /// <summary>
        /// The Smart_ handlers report a smart-tune click and the Notify_ handlers a notice click.
        /// The balloon and toast versions send the same event, and each then calls LaunchMain.
        /// </summary>
        private void Smart_BalloonClick(object sender, EventArgs e)
        {
            MonitorPlugin._ga.SendData(GADefine.ActionName.Tune_up, GADefine.ActionValue.Smart_Delete_junk_files_Click);

            LaunchMain();
        }

        private void Smart_ToastClick(object sender, EventArgs e)
        {
            MonitorPlugin._ga.SendData(GADefine.ActionName.Tune_up, GADefine.ActionValue.Smart_Delete_junk_files_Click);

            LaunchMain();
        }
        private void Notify_BalloonClick(object sender, EventArgs e)
        {
            MonitorPlugin._ga.SendData(GADefine.ActionName.Tune_up, GADefine.ActionValue.Delete_junk_files_Click);

            LaunchMain();
        }

        private void Notify_ToastClick(object sender, EventArgs e)
        {
            MonitorPlugin._ga.SendData(GADefine.ActionName.Tune_up, GADefine.ActionValue.Delete_junk_files_Click);

            LaunchMain();
        }
    }
}
