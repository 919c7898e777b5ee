/*
 * Gathers disk facts for the tune-up features: the percentage of free space on the system drive, a
 * readable size with unit, and a list of fixed volumes that are not optical or USB, with their
 * volume IDs. GetDriveInfo combines three sources: DriveInfo.GetDrives, the HDD device list from
 * ACCADSManager and a WMI Win32_CDROMDrive query. It then looks up each kept drive's ID through a
 * second WMI query on Win32_Volume. SizePresent carries the result of ConvertSizePresent as a
 * number, a unit and an optional "<" prefix.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Management;

namespace VellaTo
{
    public static class SmartTuneUpUtilities
    {
        /// <summary>
        /// 获取当前系统盘符
        /// </summary>
        /// <param name="_str_SystemDrive">系统盘符，如C:\</param>
        public static DriveInfo GetSystemDriveInfo(string _str_SystemDrive)
        {
            DriveInfo[] alldrive = DriveInfo.GetDrives();
            DriveInfo sysdrive = null;
            foreach (DriveInfo driveInfo in alldrive)
            {
                // Only fixed drives match, and the name must include the trailing backslash as
                // DriveInfo.Name does, e.g. "C:\"; with no match the method returns null.
                if (driveInfo.DriveType == DriveType.Fixed && driveInfo.Name.Equals(_str_SystemDrive, StringComparison.CurrentCultureIgnoreCase))
                {
                    sysdrive = driveInfo;
                    break;
                }
            }
            return sysdrive;
        }

        public static int GetSystemFreeSpacePercent()
        {
            // Path.GetPathRoot of the System folder gives a root such as "C:\", the form
            // GetSystemDriveInfo compares against.
            string systempath = Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.System));
            DriveInfo systemInfo = GetSystemDriveInfo(systempath);
            // Multiplying by 100 before dividing keeps integer precision and the result is
            // truncated, e.g. 150 GB free of 500 GB gives 30.
            return (int)(systemInfo.TotalFreeSpace * 100L / systemInfo.TotalSize);
        }


        /// <summary>
        /// 将byte整数转化为字符串
        /// </summary>
        /// <param name="ByteSize">byte大小</param>
        /// <param name="floatpointNum">保留小数点位数</param>
        /// <returns>返回字符串</returns>
        public static SizePresent ConvertSizePresent(long ByteSize, int floatpointNum = 2)
        {
            double liSize = 0;
            string unit = string.Empty;
            string smaller = string.Empty;
            // Sizes are worked in whole kilobytes, so 1 to 1023 bytes drop to 0 here; the last two
            // branches tell that apart from a true zero.
            long capacity = ByteSize / 1024;
            // Thresholds are in KB: above 1024^3 KB is TB, above 1024^2 KB is GB, above 1024 KB is
            // MB.
            if (capacity > 1024 * 1024 * 1024)
            {
                liSize = Math.Round((Convert.ToDouble(capacity / 1024 / 1024) / 1024), floatpointNum);
                unit = "TB";
            }
            else if (capacity > 1024 * 1024)
            {
                // Integer division runs before the final floating division, so decimals come only
                // from the last /1024. Example: 3,221,225,472 bytes is 3,145,728 KB;
                // 3,145,728/1024 = 3072, then 3072/1024.0 = 3.0 GB.
                liSize = Math.Round((Convert.ToDouble(capacity / 1024) / 1024), floatpointNum);
                unit = "GB";
            }
            else if (capacity > 1024)
            {
                // MB and KB values are rounded to whole numbers and floatpointNum is ignored;
                // 5,000,000 bytes (4882 KB) truncates to 4 MB.
                liSize = Math.Round(Convert.ToDouble(capacity / 1024), 0);
                unit = "MB";
            }
            else if (capacity >= 1)
            {
                liSize = Math.Round(Convert.ToDouble(capacity), 0);
                unit = "KB";
            }
            else if (ByteSize == 0)
            {
                liSize = 0;
                unit = "KB";
            }
            else
            {
                // Reached for 1 to 1023 bytes and for negative sizes, which are shown as "<1 KB".
                liSize = 1;
                unit = "KB";
                smaller = "<";
            }
            return new SizePresent(liSize, unit, smaller);
        }

        public static List<Alririo.CareCenter.HDDType.MyDiskInfo> GetDriveInfo()
        {
            List<Alririo.CareCenter.HDDType.MyDiskInfo> list = new List<Alririo.CareCenter.HDDType.MyDiskInfo>();
            DriveInfo[] driveinfo = DriveInfo.GetDrives();
            // This device list is used to drop drives whose partition is reported as USB,
            // removable disk or other, even when DriveInfo calls them fixed.
            List<Alririo.CareCenter.HDDType.HDDDeviceInfo> hDDDeviceinfo = Alririo.CareCenter.HDDType.ACCADSManager._Instance.GetCurrentDrive();
            List<string> list_WMI = Get_WMI_Info();
            Alririo.CareCenter.HDDType.MyDiskInfo diskinfo = new Alririo.CareCenter.HDDType.MyDiskInfo();
            foreach (System.IO.DriveInfo drive in driveinfo)
            {
                // The drive must be ready, so that VolumeLabel and DriveFormat can be read. It
                // must not be removable, and WMI must not list it as a CD-ROM; CheckODD compares
                // the name with its trailing backslash trimmed, e.g. "D:".
                if (drive.IsReady && drive.DriveType != DriveType.Removable && CheckODD(drive.Name.TrimEnd('\\'), list_WMI) == false)
                {
                    // Partitions are matched on the first two characters of the drive name, e.g.
                    // "C:", ignoring case; a drive with no entry in the device list is kept.
                    if ((hDDDeviceinfo.Find(item => item._Partition.Equals(drive.Name.ToString().Remove(2), StringComparison.OrdinalIgnoreCase)) is Alririo.CareCenter.HDDType.HDDDeviceInfo deviceInfo) && (deviceInfo._DeviceType == Alririo.CareCenter.HDDType.DriveType.Type_USB || deviceInfo._DeviceType == Alririo.CareCenter.HDDType.DriveType.Type_RemovableDisk || deviceInfo._DeviceType == Alririo.CareCenter.HDDType.DriveType.Type_Other))
                        continue;
                    diskinfo.DiskLabel = drive.VolumeLabel.ToString();
                    diskinfo.DiskFormat = drive.DriveFormat.ToString();
                    diskinfo.FragmentSpace = string.Empty;
                    diskinfo.LastRunTime = default(DateTime);
                    diskinfo.DiskName = drive.Name.ToString().Remove(2);
                    diskinfo.VolumeID = GetVolumeId(diskinfo.DiskName);
                    diskinfo.Type = drive.DriveType;
                    list.Add(diskinfo);
                }
            }
            return list;
        }

        /// <summary>
        /// get volume device id by drive letter
        /// </summary>
        /// <param name="driveLetter">drive letter wit ":" ex. "c:"</param>
        public static string GetVolumeId(string driveLetter)
        {
            string volume = string.Empty;
            // Backslashes and single quotes are escaped so the letter stays inside the WQL string
            // literal.
            string escapedLetter = (driveLetter ?? string.Empty).Replace("\\", "\\\\").Replace("'", "\\'");
            using (ManagementObjectSearcher partitions = new ManagementObjectSearcher("SELECT * FROM Win32_Volume WHERE DriveLetter='" + escapedLetter + "'"))
            {
                ManagementObjectCollection queryCollection1 = partitions.Get();

                foreach (ManagementObject mo in queryCollection1)
                {
                    // If several volumes match, the last one wins; with none the result stays
                    // empty. For a DeviceID of the form \\?\Volume{GUID}\, skipping four
                    // characters and taking 44 keeps Volume{GUID}.
                    volume = mo["DeviceID"].ToString().Substring(4, 44);
                    mo.Dispose();
                }
                partitions.Dispose();
            }
            return volume;
        }

        private static List<string> Get_WMI_Info()
        {
            List<string> info = new List<string>();
            ManagementObjectSearcher searcherODD = new ManagementObjectSearcher("SELECT * FROM Win32_CDROMDrive");
            foreach (ManagementObject line in searcherODD.Get())
            {
                // A CD-ROM whose Drive property cannot be read adds a single space, which never
                // equals a drive name like "D:".
                try
                {
                    info.Add(line["Drive"].ToString());
                    continue;
                }
                catch { info.Add(" "); continue; }
            }
            searcherODD.Dispose();
            return info;
        }
        /// <summary>
        /// 檢查光碟機是否存在
        /// </summary>
        private static bool CheckODD(string SelectPath, List<string> strResult)
        {
            // An empty list means there are no optical drives, so nothing is excluded.
            if (strResult.Count > 0)
            {
                foreach (string item in strResult)
                {
                    if (item.Equals(SelectPath, StringComparison.OrdinalIgnoreCase))
                        return true;
                }
            }
            return false;
        }

    }

    /// <summary>
    /// Read-only result of ConvertSizePresent; Smaller is "&lt;" only for sizes under 1 KB and
    /// empty otherwise.
    /// </summary>
    public class SizePresent
    {
        private string _strUnit = "";
        private double _dSize = 0;
        private string _strSmaller = "";
        public SizePresent(double size = 0, string unit = "", string smaller = "")
        {
            _strUnit = unit;
            _dSize = size;
            _strSmaller = smaller;
        }

        public string Unit
        {
            get { return _strUnit; }
        }
        public string Smaller
        {
            get { return _strSmaller; }
        }
        public double Size
        {
            get { return _dSize; }
        }
    }


}
