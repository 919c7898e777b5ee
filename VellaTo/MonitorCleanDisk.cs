/*
 * Watches free space on the system drive on a timer and, once it falls below a set percent, shows
 * one notification and stops itself. StartMonitor reads the interval from _valueLists and starts a
 * timer whose Elapsed handler, CountingSpacePercent, runs the check. StopMonitor unhooks that
 * handler and stops the timer.
 */
using System;
using System.IO;
using System.Timers;
using MonitorControlLib;
using Alririo.CareCenter.ACCUtilities;

namespace VellaTo
{
    class MonitorCleanDisk : IMonitorObject
    {
        private static String _str_SystemDrive = String.Empty;
        private System.Timers.Timer _scanTimer;
        /// <summary>
        /// Passed straight to Timer, which counts milliseconds, so 7200000 is two hours;
        /// MonitorPlugin registers this and _notifyPercent as this monitor's defaults.
        /// </summary>
        public Int32 _scanInterval = 7200000;	// (7200*1000).
        public Int32 _notifyPercent = 10;
        public string _NotifyInterval_second = "NotifyInterval_second";
        public string _NotifyPercent = "NotifyPercent";
        string _NotifyTitle = String.Empty;
        string _NotifyContent = String.Empty;

        public MonitorCleanDisk()
        {
            // Keeps only the root of the system folder's path, for example "C:\".
            _str_SystemDrive = (Path.GetPathRoot(Environment.GetFolderPath(System.Environment.SpecialFolder.System)));
            _NotifyTitle = StringTable.Instance._NotifyTitle;
            _NotifyContent = StringTable.Instance._NotifyCDLackSpace;
        }

       

        public override Boolean UpdateMonitor()
        {
            return true;
        }

        public override Boolean StartMonitor()
        {
            object value = null;
            // A stored interval replaces the field; without one the field keeps its current value.
            _valueLists.TryGetValue(_NotifyInterval_second, out value);
            if (value != null)
                _scanInterval = (int)value;

            _scanTimer = new System.Timers.Timer(_scanInterval);
            // Removing before adding keeps the handler attached once on this timer.
            _scanTimer.Elapsed -= CountingSpacePercent;
            _scanTimer.Elapsed += CountingSpacePercent;
            _scanTimer.Start();

            return true;
        }

        public override Boolean StopMonitor()
        {
            if (_scanTimer != null)
            {
                _scanTimer.Elapsed -= CountingSpacePercent;
                _scanTimer.Stop();
            }

            return true;
        }

        void CountingSpacePercent(object sender, ElapsedEventArgs e)
        {
            // A full-screen app only skips this tick; the timer keeps running, so the check comes
            // again next interval.
            if (FullScreenDetector.CFullScreenDetector.Instance.CurrentAppFullScreenOnMainDisplay())
                return;

            int freeSpacePercent = SmartTuneUpUtilities.GetSystemFreeSpacePercent();

            object value = null;
            // The threshold is read again on every tick, so a changed NotifyPercent applies
            // without a restart.
            _valueLists.TryGetValue(_NotifyPercent, out value);
            if (value != null)
                _notifyPercent = (int)value;			

            // With the default 10, 7% free notifies and 10% does not.
            if (freeSpacePercent < _notifyPercent && IsNotifyMode())
            {
                string _notifycontent = _NotifyContent.Replace("'value'", freeSpacePercent.ToString());
                NamePipeManagement.Instance.showNotify(_NotifyTitle, _notifycontent);
                Alririo.CareCenter.ACCNotifyShow.LogHistory.In(_NotifyTitle, _notifycontent, "TuneUp", true, Alririo.CareCenter.ACCNotifyShow.LogHistory.iconImg.PWM);

                // After one notification the timer stays stopped until StartMonitor runs again.
                StopMonitor();
            }

        }

        private void NPI_BalloonClick(object sender, System.EventArgs e)
        {
            LaunchMain();
        }

        private void NPI_ToastClick(object sender, System.EventArgs e)
        {
            LaunchMain();
        }
    }
}
