/*
 * Measures how much the startup programs load the boot and, when the score is too high, shows a
 * notification, writes it to the notify history and sends an analytics event. StartMonitor fills
 * the app collection from the perf manager, sets current and total loading on the StartupLoading
 * object, then reads its score. Nothing is measured while a full-screen app is on the main display
 * or outside notify mode. The manager and collection are released after every run and rebuilt on
 * the next one.
 */
using System;
using System.Collections.ObjectModel;
using MonitorControlLib;
using Alririo.CareCenter.ACCUtilities;
using Alririo.CareCenter.ACCTuneUpPlg;

namespace VellaTo
{
    /// <summary>
    /// Single-shot check that notifies when the startup programs make the boot slow.
    /// </summary>
    class MonitorStartUpApps : IMonitorObject
    {
        private static String CLASSNAME = "[MonitorStartUpApps]";

        StartupPerfManager _pstartupPerfManager;
        ObservableCollection<Alririo.CareCenter.ACCTuneUpPlg.StartupPerfData> m_pStartupAPPs;

        /// <summary>
        /// Created once in the constructor and not released by StopMonitor, so it keeps the last
        /// current and total values between runs.
        /// </summary>
        StartupLoading m_StartupLoading;
        int _startupLoading;


        string _NotifyTitle = String.Empty;
        string _NotifyContent = String.Empty;
        string _NotifyAutoPerformanceWarning = String.Empty;

        public MonitorStartUpApps()
        {

            LogDebug.Log.i(CLASSNAME + " Start.");

            // The texts are copied from the string table once here, and every later notification
            // uses these copies.
            _NotifyTitle = StringTable.Instance._NotifyTitle;
            _NotifyContent = StringTable.Instance._NotifySApp;
            _NotifyAutoPerformanceWarning = StringTable.Instance._AutoPerformanceWarning;

            if (_pstartupPerfManager == null)
                _pstartupPerfManager = new StartupPerfManager();

            if (m_pStartupAPPs == null)
                m_pStartupAPPs = new ObservableCollection<StartupPerfData>();

            m_StartupLoading = new StartupLoading();

            LogDebug.Log.i(CLASSNAME + " End.");
        }

        /// <summary>
        /// Runs the check once and always ends by calling StopMonitor, which releases the manager
        /// and the collection. The null checks rebuild both objects for the next call.
        /// </summary>
        public override Boolean StartMonitor()
        {
            // When this or the notify-mode check fails, nothing is measured, but StopMonitor below
            // still runs.
            if (!FullScreenDetector.CFullScreenDetector.Instance.CurrentAppFullScreenOnMainDisplay())
            {
                if (IsNotifyMode())
                {
                    if (_pstartupPerfManager == null)
                        _pstartupPerfManager = new StartupPerfManager();

                    if (m_pStartupAPPs == null)
                        m_pStartupAPPs = new ObservableCollection<StartupPerfData>();

                    // The collection is passed by ref, so the two loading calls below use whatever
                    // instance this call leaves in the field.
                    _pstartupPerfManager.ShowStartupAppData(ref m_pStartupAPPs);
                    // Both loadings are set before StartupLoadingScore is read in the check below.
                    m_StartupLoading.CurrentLoaing = _pstartupPerfManager.CalCurrentStartupLoading(m_pStartupAPPs);
                    m_StartupLoading.TotalLoading = _pstartupPerfManager.CalTotalStartupLoading(m_pStartupAPPs);

                    // Notifies when the loading score is above 15. In test mode it always
                    // notifies.
                    if (m_StartupLoading.StartupLoadingScore > 15 || IsTestMode())
                    {
                        // The toast uses the notify title, while the history entry below stores
                        // the same content under the performance-warning title.
                        NamePipeManagement.Instance.showNotify(_NotifyTitle, _NotifyContent);
                        Alririo.CareCenter.ACCNotifyShow.LogHistory.In(_NotifyAutoPerformanceWarning, _NotifyContent, "TuneUp", true, Alririo.CareCenter.ACCNotifyShow.LogHistory.iconImg.PWM);
                        // Sent through the static analytics client that MonitorPlugin creates.
                        MonitorPlugin._ga.SendData(Alririo.CareCenter.ACCUtilities.GADefine.ActionName.Startup_Application, Alririo.CareCenter.ACCUtilities.GADefine.ActionValue.Startup_Toast);
                    }
                }
            }

            StopMonitor();

            return true;
        }

        public override Boolean StopMonitor()
        {
            // Dropping these references is what the null checks in StartMonitor depend on.
            _pstartupPerfManager = null;
            m_pStartupAPPs = null;
            return true;
        }

        /// <summary>
        /// An update simply runs the whole check again.
        /// </summary>
        public override Boolean UpdateMonitor()
        {
            return StartMonitor();
            
        }
         
        /// Event
        private void NPI_BalloonClick(object sender, System.EventArgs e)
        {
            // Each click records the click event first, then opens the main app; the toast handler
            // below does the same.
            MonitorPlugin._ga.SendData(Alririo.CareCenter.ACCUtilities.GADefine.ActionName.Startup_Application, Alririo.CareCenter.ACCUtilities.GADefine.ActionValue.Startup_Click);
            LaunchMain();
        }

        private void NPI_ToastClick(object sender, System.EventArgs e)
        {
            MonitorPlugin._ga.SendData(Alririo.CareCenter.ACCUtilities.GADefine.ActionName.Startup_Application, Alririo.CareCenter.ACCUtilities.GADefine.ActionValue.Startup_Click);
            LaunchMain();
        }

    }
}
