// Stand-in for the monitor host's system watchers: the machine's load and the session changes.
using System;
using Microsoft.Win32;
using Monitor_daNetLib4;

namespace MonitorControlLib
{
    /// <summary>The machine's load; this stand-in measures none and reports a normal load.</summary>
    public class DetectIdle
    {
        public static DetectIdle Inst { get; } = new DetectIdle();

        public MonitorEnums.SystemLoadingStatus GetSysLoadingStatus()
        {
            return MonitorEnums.SystemLoadingStatus.Normal;
        }
    }

    /// <summary>Calls back on session changes (lock, unlock, log on) of Windows.</summary>
    public class MonitorSystemSessionChange
    {
        public static MonitorSystemSessionChange Instance { get; } = new MonitorSystemSessionChange();

        public void AddChangeCallBack(Action<SessionSwitchEventArgs> callBack)
        {
            SystemEvents.SessionSwitch += (sender, e) => callBack(e);
        }
    }
}
