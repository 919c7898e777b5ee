using System;
using System.Collections.Generic;
using System.Management;

namespace DiagnosticPlugin
{
    /// <summary>The hardware ids of the signed drivers (WMI Win32_PnPSignedDriver), read once.</summary>
    public class WmiDriverHardwareIDsList
    {
        private readonly List<string[]> m_Drivers = new List<string[]>();

        /// <summary>Reads every driver's name, device id and hardware id; slow, so it is done once.</summary>
        public void GetAllDriversHardwareIdViaWMI()
        {
            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT DeviceName, DeviceID, HardWareID FROM Win32_PnPSignedDriver"))
                {
                    foreach (ManagementBaseObject driver in searcher.Get())
                    {
                        m_Drivers.Add(new[] { driver["DeviceName"] as string ?? "", driver["DeviceID"] as string ?? "", driver["HardWareID"] as string ?? "" });
                    }
                }
            }
            catch (Exception ex)
            {
                LogDebug.Log.e("[WmiDriverHardwareIDsList] GetAllDriversHardwareIdViaWMI()", ex);
            }
        }

        /// <summary>
        /// The hardware id of the driver whose name is tarCheckName, or, with bCheckDeviceID, whose
        /// device id contains it; "" when none is.
        /// </summary>
        public string GetTheHardwareIDs(string tarCheckName, bool bCheckDeviceID)
        {
            foreach (string[] driver in m_Drivers)
            {
                if (driver[0].Equals(tarCheckName, StringComparison.OrdinalIgnoreCase)
                    || (bCheckDeviceID && driver[1].IndexOf(tarCheckName, StringComparison.OrdinalIgnoreCase) >= 0))
                {
                    return driver[2];
                }
            }
            return string.Empty;
        }
    }
}
