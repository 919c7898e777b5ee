// Stand-in for the monitor host's value store: each monitor's values and status under
// HKLM\SOFTWARE\OEM\Monitor\<monitor name>; INT and DWORD values are kept as DWORDs.
using System.Collections.Generic;
using Microsoft.Win32;
using Monitor_daNetLib4;

namespace MonitorDataHelper
{
    public class DataHelper
    {
        public const string StatusValueName = "MonitorStatus";

        private readonly string _root;

        public DataHelper(string root = @"SOFTWARE\OEM\Monitor")
        {
            _root = root;
        }

        /// <summary>The value, or null when the monitor has none of that name.</summary>
        public object GetRegistryKeyValue(string monitorName, string valueName)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(_root + @"\" + monitorName))
            {
                return key?.GetValue(valueName);
            }
        }

        public void UpdateValue(string monitorName, string valueName, object value, MonitorEnums.RegistryValueType type = MonitorEnums.RegistryValueType.STRING)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(_root + @"\" + monitorName))
            {
                if (type == MonitorEnums.RegistryValueType.STRING)
                {
                    key.SetValue(valueName, value.ToString(), RegistryValueKind.String);
                }
                else
                {
                    key.SetValue(valueName, (int)value, RegistryValueKind.DWord);
                }
            }
        }

        public void UpdateMonitorStatusStatus(string monitorName, MonitorEnums.MonitorStatus status)
        {
            UpdateValue(monitorName, StatusValueName, status.ToString());
        }

        /// <summary>Every value of a monitor, DWORDs as Int32.</summary>
        public Dictionary<string, object> GetValues(string monitorName)
        {
            Dictionary<string, object> values = new Dictionary<string, object>();
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(_root + @"\" + monitorName))
            {
                if (key != null)
                {
                    foreach (string name in key.GetValueNames())
                    {
                        values[name] = key.GetValue(name);
                    }
                }
            }
            return values;
        }
    }
}
