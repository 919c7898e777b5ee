using System;
using System.Collections.Generic;
using System.Management;

namespace Alririo.CareCenter.HDDType
{
    /// <summary>How a disk is attached.</summary>
    public enum DriveType
    {
        Type_HDD,
        Type_USB,
        Type_RemovableDisk,
        Type_Other
    }

    public enum DefragStatus
    {
        Defraging,
        Finish
    }

    /// <summary>A volume to optimize.</summary>
    public struct MyDiskInfo
    {
        public string DiskLabel;
        public string DiskFormat;
        public string FragmentSpace;
        /// <summary>The drive letter with its colon, e.g. "C:".</summary>
        public string DiskName;
        public string VolumeID;
        public DateTime LastRunTime;
        public System.IO.DriveType Type;
    }

    /// <summary>A partition and how the disk that holds it is attached.</summary>
    public class HDDDeviceInfo
    {
        /// <summary>The drive letter with its colon, e.g. "C:".</summary>
        public string _Partition;
        public DriveType _DeviceType;
    }

    /// <summary>The disks of the machine, from WMI.</summary>
    public class ACCADSManager
    {
        /// <summary>
        /// One shared instance. GetCurrentDrive keeps no state, so each call queries WMI afresh.
        /// </summary>
        public static ACCADSManager _Instance { get; } = new ACCADSManager();

        /// <summary>Each lettered partition with the attachment of its disk (Win32_DiskDrive).</summary>
        public List<HDDDeviceInfo> GetCurrentDrive()
        {
            List<HDDDeviceInfo> partitions = new List<HDDDeviceInfo>();
            using (ManagementObjectSearcher disks = new ManagementObjectSearcher("SELECT * FROM Win32_DiskDrive"))
            {
                foreach (ManagementObject disk in disks.Get())
                {
                    // MediaType can be missing. The empty string then leaves the disk as
                    // Type_Other unless it is on USB.
                    string media = disk["MediaType"] as string;
                    if (media == null)
                    {
                        media = String.Empty;
                    }
                    DriveType type = DriveType.Type_Other;
                    // USB is tested first, so a USB disk reported as fixed or removable media
                    // still counts as Type_USB.
                    if ("USB".Equals(disk["InterfaceType"] as string, StringComparison.OrdinalIgnoreCase))
                    {
                        type = DriveType.Type_USB;
                    }
                    else if (media.IndexOf("Removable", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        type = DriveType.Type_RemovableDisk;
                    }
                    else if (media.IndexOf("Fixed", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        type = DriveType.Type_HDD;
                    }
                    // One entry per drive letter. A disk with no lettered partition adds nothing,
                    // and one with several adds each of them with the same type.
                    foreach (ManagementObject partition in disk.GetRelated("Win32_DiskPartition"))
                    {
                        foreach (ManagementObject logical in partition.GetRelated("Win32_LogicalDisk"))
                        {
                            partitions.Add(new HDDDeviceInfo { _Partition = (string)logical["DeviceID"], _DeviceType = type });
                        }
                    }
                }
            }
            return partitions;
        }
    }
}
