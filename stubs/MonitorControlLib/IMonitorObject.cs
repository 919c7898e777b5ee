// Stand-in for the SDK of the product's background monitor, a host program that is not part of
// this project: the bases of its plug-ins and monitors, and what the host hands them.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using Monitor_daNetLib4;
using MonitorDataHelper;

namespace MonitorControlLib
{
    /// <summary>A monitor: the host hands it its values and starts, updates and stops it.</summary>
    public abstract class IMonitorObject
    {
        public string _monitorName;
        public MonitorEnums.MonitorStatus _monitorStatus;
        protected IDictionary<string, object> _valueLists = new Dictionary<string, object>();
        protected DataHelper _dataHelper;

        private readonly List<KeyValuePair<string, KeyValuePair<object, MonitorEnums.RegistryValueType>>> _defaults =
            new List<KeyValuePair<string, KeyValuePair<object, MonitorEnums.RegistryValueType>>>();

        public abstract bool StartMonitor();

        public abstract bool StopMonitor();

        public abstract bool UpdateMonitor();

        /// <summary>A value the store gets when it has none of that name.</summary>
        public void AddDefaultValue(string name, object value, MonitorEnums.RegistryValueType type)
        {
            _defaults.Add(new KeyValuePair<string, KeyValuePair<object, MonitorEnums.RegistryValueType>>(name, new KeyValuePair<object, MonitorEnums.RegistryValueType>(value, type)));
        }

        /// <summary>Whether the user wants notices (the store's Settings\NotifyMode, on unless "false").</summary>
        protected bool IsNotifyMode()
        {
            return !"false".Equals(_dataHelper.GetRegistryKeyValue("Settings", "NotifyMode") as string, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>Whether the user lets the monitors fix things themselves (Settings\SmartTuneMode "true").</summary>
        protected bool IsSmartTuneMode()
        {
            return "true".Equals(_dataHelper.GetRegistryKeyValue("Settings", "SmartTuneMode") as string, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>The monitor's "Test" value: short intervals and no waiting for idle.</summary>
        protected bool IsTestMode()
        {
            return "true".Equals(_dataHelper.GetRegistryKeyValue(_monitorName, "Test") as string, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>Starts the main program (CareCenter.exe, else ControlCenter.exe) of the folder above the plug-in.</summary>
        protected void LaunchMain()
        {
            string folder = Directory.GetParent(Path.GetDirectoryName(GetType().Assembly.Location)).FullName;
            foreach (string program in new[] { "CareCenter.exe", "ControlCenter.exe" })
            {
                if (File.Exists(Path.Combine(folder, program)))
                {
                    Process.Start(new ProcessStartInfo(Path.Combine(folder, program), "FromNotification"));
                    return;
                }
            }
        }

        /// <summary>Tells the main program a monitor's job runs (the store's Running value), with what it works on.</summary>
        protected void MonitorIsRunning(List<object> items = null)
        {
            _dataHelper.UpdateValue(_monitorName, "Running", "true");
        }

        protected void MonitorIsNotRunning(List<object> items = null)
        {
            _dataHelper.UpdateValue(_monitorName, "Running", "false");
        }

        /// <summary>
        /// The host's part before a start: stores the defaults that are missing and the status the
        /// plug-in gave when none is stored, then hands the monitor the store and its values. A
        /// stored FINISHED or DISABLE status is kept, and the host then does not start it.
        /// </summary>
        public void LoadValues(DataHelper dataHelper)
        {
            _dataHelper = dataHelper;
            foreach (var item in _defaults)
            {
                if (dataHelper.GetRegistryKeyValue(_monitorName, item.Key) == null)
                {
                    dataHelper.UpdateValue(_monitorName, item.Key, item.Value.Key, item.Value.Value);
                }
            }
            if (dataHelper.GetRegistryKeyValue(_monitorName, DataHelper.StatusValueName) == null)
            {
                dataHelper.UpdateMonitorStatusStatus(_monitorName, _monitorStatus);
            }
            _monitorStatus = (MonitorEnums.MonitorStatus)System.Enum.Parse(typeof(MonitorEnums.MonitorStatus), (string)dataHelper.GetRegistryKeyValue(_monitorName, DataHelper.StatusValueName));
            _valueLists = dataHelper.GetValues(_monitorName);
        }
    }

    /// <summary>The monitors a plug-in registers.</summary>
    public class MonitorSelector
    {
        public readonly List<IMonitorObject> Monitors = new List<IMonitorObject>();

        public void AddMonitorObj(IMonitorObject monitor)
        {
            Monitors.Add(monitor);
        }
    }

    /// <summary>A monitor plug-in: the host filters it, lets it register its monitors and runs them.</summary>
    public abstract class IMPlugin
    {
        protected MonitorSelector _MonitorSelector = new MonitorSelector();

        public MonitorEnums.Plugins PluginType { get; private set; }

        public IList<IMonitorObject> MonitorObjects
        {
            get { return _MonitorSelector.Monitors; }
        }

        protected void SetPluginType(MonitorEnums.Plugins pluginType)
        {
            PluginType = pluginType;
        }

        /// <summary>False when the plug-in does not run on this machine.</summary>
        public virtual bool FilterMonitor()
        {
            return true;
        }

        public virtual void InitMonitorObjects()
        {
        }
    }
}
