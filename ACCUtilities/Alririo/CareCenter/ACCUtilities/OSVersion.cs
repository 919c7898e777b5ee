using System;
using Microsoft.Win32;

namespace Alririo.CareCenter.ACCUtilities
{
    /// <summary>The Windows version, from the registry, which tells it whatever the program's manifest says.</summary>
    public class OSVersion
    {
        public static OSVersion Instance { get; } = new OSVersion();

        public OSVersionEnum GetOSVersion()
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion"))
                {
                    if (key == null)
                    {
                        return OSVersionEnum.Unknow;
                    }
                    if (key.GetValue("CurrentMajorVersionNumber") != null)
                    {
                        return OSVersionEnum.Windows10Later;
                    }
                    switch (key.GetValue("CurrentVersion") as string)
                    {
                        case "5.0": return OSVersionEnum.Windows2000;
                        case "5.1":
                        case "5.2": return OSVersionEnum.WindowsXP;
                        case "6.0": return OSVersionEnum.WindowsVista;
                        case "6.1": return OSVersionEnum.Windows7;
                        case "6.2": return OSVersionEnum.Windows8;
                        case "6.3": return OSVersionEnum.Windows81;
                        default: return OSVersionEnum.Unknow;
                    }
                }
            }
            catch (Exception)
            {
                return OSVersionEnum.Unknow;
            }
        }
    }
}
