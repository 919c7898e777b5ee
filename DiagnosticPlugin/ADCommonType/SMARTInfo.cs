using System;
using System.Collections.Generic;

namespace ADCommonType
{
    public enum HDDDriveType
    {
        UNKNOWN,
        PATA,
        SATA,
        RAID_PATA,
        RAID_SATA,
        RAID_PATA_MTOOL,
        RAID_SATA_MTOOL,
        USB_HDD,
        USB_SSD,
        UFD,
        SAS,
        FCAL,
        SCSI_HDD,
        SCSI_CDROM,
        NVME_M2,
        NVME_U2,
        RAID_NVME_M2,
        RAID_NVME_U2,
        OPTANE_SSD
    }

    /// <summary>A disk to read: how it is attached and how the SMART tools reach it.</summary>
    public class DiskDriveDetail
    {
        public HDDDriveType driveType;
        /// <summary>The N of \\.\PhysicalDriveN.</summary>
        public int m_iDiskDriveNumber;
        /// <summary>The disk's index behind a RAID controller.</summary>
        public int m_iRAIDCompNumber;
        public string m_ModelName = string.Empty;
        public string m_SerialNum = string.Empty;
        public string m_interface = string.Empty;
        public string m_Manufacturer = string.Empty;
        public string m_FirmwareVer = string.Empty;
        /// <summary>The path CreateFile opens, \\.\PhysicalDriveN.</summary>
        public string m_DiskDeviceID = string.Empty;
        /// <summary>smartctl's device argument for a SCSI disk.</summary>
        public string m_sCmdSmartctl = string.Empty;
        public bool m_IsATACmdSuccessful;
        public bool m_IsIntelRSTCmdSuccessful;
    }

    public enum SMARTStatus
    {
        RET_UNKNOWN,
        RET_SUCCESS,
        RET_WARNING,
        RET_FAIL
    }

    public enum QuerySMARTInfoResult
    {
        SMART_SUCCESS,
        SMART_ERROR,
        SMART_NOT_SUPPORT
    }

    public enum SMART_Self_Test_Type
    {
        SMART_Self_Test_None,
        SMART_Self_Test_Short,
        SMART_Self_Test_Long,
        SMART_Self_Test_ShortConveyance
    }

    public enum SMART_FEATURE_SET_STATE
    {
        DEV_SUPPORT_EN_STATE_SUPPORTED,
        DEV_SUPPORT_EN_STATE_NOT_SUPPORTED,
        DEV_SUPPORT_EN_STATE_UNKNOWN,
        DEV_SUPPORT_EN_STATE_ERROR
    }

    /// <summary>What smartctl says of a disk's SMART feature set.</summary>
    public class DiskSCSIInfo
    {
        public bool bSMART_FeatureSet_Enabled;
        public SMART_FEATURE_SET_STATE mSMART_FeatureSet_State;
    }

    /// <summary>One SMART attribute: its values and its rating, "OK", "Warning" or "Error".</summary>
    public class Data
    {
        /// <summary>"(hex id) name".</summary>
        public string m_Attribute;
        public int m_Current;
        public int m_Worst;
        public int m_Threshold;
        public double m_RawData;
        public string m_Data = string.Empty;
        public string m_IsOK = "OK";
        public bool m_IsInData;

        public Data(string attribute)
        {
            m_Attribute = attribute;
        }

        public override string ToString()
        {
            return m_Attribute;
        }
    }

    /// <summary>The SMART information of one disk.</summary>
    public class SMARTInfo
    {
        public class SelfTestTime
        {
            /// <summary>Minutes the short, extended and conveyance self-tests take.</summary>
            public int m_iTimeShort;
            public int m_iTimeLong;
            public int m_iTimeConveyance;
        }

        public SMARTStatus IsOK = SMARTStatus.RET_UNKNOWN;
        public Dictionary<int, Data> Attributes = new Dictionary<int, Data>();
        public string Model = string.Empty;
        public string Serial = string.Empty;
        public string Type = string.Empty;
        public QuerySMARTInfoResult enumQueryRes;
        public bool isSupportConveyance;
        public bool isSupportSMARTInfo;
        public SelfTestTime selfTestTime = new SelfTestTime();

        /// <summary>The ATA attribute names; solid-state drives name some ids their own way.</summary>
        private static readonly Dictionary<int, string> AttributeNames = new Dictionary<int, string>
        {
            { 1, "Raw Read Error Rate" }, { 2, "Throughput Performance" }, { 3, "Spin Up Time" },
            { 4, "Start/Stop Count" }, { 5, "Reallocated Sectors Count" }, { 7, "Seek Error Rate" },
            { 8, "Seek Time Performance" }, { 9, "Power-On Hours" }, { 10, "Spin Retry Count" },
            { 11, "Calibration Retry Count" }, { 12, "Power Cycle Count" }, { 13, "Soft Read Error Rate" },
            { 183, "Runtime Bad Block" }, { 184, "End-to-End Error" }, { 187, "Reported Uncorrectable Errors" },
            { 188, "Command Timeout" }, { 189, "High Fly Writes" }, { 190, "Airflow Temperature" },
            { 191, "G-Sense Error Rate" }, { 192, "Power-off Retract Count" }, { 193, "Load Cycle Count" },
            { 194, "Temperature" }, { 195, "Hardware ECC Recovered" }, { 196, "Reallocation Event Count" },
            { 197, "Current Pending Sector Count" }, { 198, "Uncorrectable Sector Count" },
            { 199, "UltraDMA CRC Error Count" }, { 200, "Multi-Zone Error Rate" }, { 220, "Disk Shift" },
            { 222, "Loaded Hours" }, { 223, "Load/Unload Retry Count" }, { 224, "Load Friction" },
            { 226, "Load-in Time" }, { 240, "Head Flying Hours" }, { 241, "Total LBAs Written" },
            { 242, "Total LBAs Read" }
        };

        private static readonly Dictionary<int, string> SolidStateAttributeNames = new Dictionary<int, string>
        {
            { 170, "Available Reserved Space" }, { 171, "Program Fail Count" }, { 172, "Erase Fail Count" },
            { 173, "Wear Leveling Count" }, { 174, "Unexpected Power Loss Count" }, { 177, "Wear Range Delta" },
            { 181, "Program Fail Count Total" }, { 182, "Erase Fail Count Total" }, { 231, "SSD Life Left" },
            { 232, "Endurance Remaining" }, { 233, "Media Wearout Indicator" }
        };

        /// <summary>
        /// The attribute's name. An id the tables do not know is a vendor's own attribute: it keeps
        /// its row under a generic name.
        /// </summary>
        public static bool GetAttName(int id, string manufacturer, HDDDriveType driveType, string model, string firmware, out string name)
        {
            if (!AttributeNames.TryGetValue(id, out name) && !SolidStateAttributeNames.TryGetValue(id, out name))
            {
                name = "Vendor Specific";
            }
            return true;
        }

        /// <summary>
        /// The 48-bit raw value (six little-endian bytes of the eight given) as a number and as text.
        /// The temperatures (190, 194) are the low byte; the bytes above hold the minimum and maximum.
        /// </summary>
        public void GetRAWData(int id, byte[] raw, out double value, out string text)
        {
            ulong number = BitConverter.ToUInt64(raw, 0) & 0xFFFFFFFFFFFFUL;
            if (id == 190 || id == 194)
            {
                number = raw[0];
            }
            value = number;
            text = number.ToString();
        }
    }
}
