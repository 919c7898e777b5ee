using System;
using System.Management;

namespace Alririo.CareCenter.ACCUtilities
{
    /// <summary>
    /// WMI look-ups of the hardware.
    /// </summary>
    public static class HardwareDeviceManager
    {
        public enum MachineType
        {
            Unknown,
            Desktop,
            Notebook,
            Tablet
        }

        /// <summary>
        /// Sets value to the property of the last object the query returns; value is left as it is
        /// when no object has it. WMI errors are thrown to the caller.
        /// </summary>
        public static void Get_WMI_Info(string query, string property, ref string value)
        {
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(query))
            {
                foreach (ManagementBaseObject obj in searcher.Get())
                {
                    object result = obj[property];
                    if (result != null)
                    {
                        value = result.ToString();
                    }
                }
            }
        }

        /// <summary>
        /// From the chassis types of Win32_SystemEnclosure: portable, laptop, notebook and
        /// sub-notebook (8, 9, 10, 14) are a Notebook, tablet, convertible and detachable (30, 31,
        /// 32) a Tablet, others a Desktop.
        /// </summary>
        public static MachineType GetMachineType()
        {
            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_SystemEnclosure"))
                {
                    foreach (ManagementBaseObject obj in searcher.Get())
                    {
                        foreach (ushort chassis in (ushort[])obj["ChassisTypes"])
                        {
                            if (chassis == 8 || chassis == 9 || chassis == 10 || chassis == 14)
                            {
                                return MachineType.Notebook;
                            }
                            if (chassis >= 30 && chassis <= 32)
                            {
                                return MachineType.Tablet;
                            }
                        }
                    }
                }
                return MachineType.Desktop;
            }
            catch (Exception)
            {
                return MachineType.Unknown;
            }
        }
    }
}
