using System;
using System.Management;
using System.Windows.Forms;
using System.Timers;
using ADCommonType;
using DiagnosticEvent;
using System.Linq;
using System.Xml.XPath;
using System.Runtime.InteropServices;

public enum ENUM_DRIVE_POSITION_UNIT
{
    UNKNOWN = 0,
    LBA = 1,
    GB = 2,
    MB = 3,
    KB = 4
};

namespace DiagnosticPlugin
{
    /// <summary>
    /// Numbering starts at 1, so a default value of 0 is not a valid scan kind.
    /// </summary>
    public enum ENUM_TYPE_SCAN { BAD_SECTOR_SCAN = 1, LINEAR_SEEK, RANDOM_SEEK };

    public enum METHOD_GETSMARTINFO { DEFAULT =0, ATACOM, SMARTMONTOOL, NVMECOM};

    public enum ENUM_SCANFUNCRETURN
    {
        FUNRETURNCODE_OK = 0,
        FUNRETURNCODE_FAIL = -1,
        FUNRETURNCODE_ERRPARAM = -2,
        FUNRETURNCODE_CANCEL = -3,
        FUNFUNRETURNCODE_BADBLOCK = -4,
        FUNRETURNCODE_BADBLOCK_NOTREACHETHRESHOLD = -10,
        /// <summary>
        /// TRYAGAIN is the only positive code; a test for "less than OK" catches every failure but
        /// not a retry.
        /// </summary>
        FUNRETURNCODE_TRYAGAIN = 1,
        FUNRETURNCODE_NOTSTART = -6,
        FUNRETURNCODE_GETADDR = -7,
        FUNRETURNCODE_GETDISKHANDLE = -8,
        FUNRETURNCODE_NOTENOUGHMEM = -9,
        FUNRETURNCODE_CMDNOTSUPPORT = -11,
        FUNRETURNCODE_ERRREGSET = -12,
        FUNRETURNCODE_DRIVEFAIL = -13
    }

    /// <summary>
    /// ScanResult of one item agent 表示 掃描/seek 結果
    /// </summary>
    public enum ENUM_SCANRESULTSTATE
    {
        SCANRESULT_PASS = 1,
        SCANRESULT_CANCELLED = 2,
        SCANRESULT_BADBLOCK = 3,
        SCANRESULT_BADBLOCK_NOTREACHETHRESHOLD = 5,
        /// <summary>
        /// The values are not in declaration order: FUNFAIL is 4 and BADBLOCK_NOTREACHETHRESHOLD is
        /// 5, so code that compares or stores states must use the numbers, not the order.
        /// </summary>
        SCANRESULT_FUNFAIL = 4,
        /// <summary>
        /// Zero means still running, so a default-initialised state reads as RUNNING rather than
        /// NOTSTART.
        /// </summary>
        SCANRESULT_RUNNING = 0,
        /// <summary>
        /// These members take their values from ENUM_SCANFUNCRETURN, so the negative codes -6 to -9
        /// and -13 match the function return codes one to one; changing a return code changes the
        /// state too.
        /// </summary>
        SCANRESULT_NOTSTART = ENUM_SCANFUNCRETURN.FUNRETURNCODE_NOTSTART,
        SCANRESULT_GETADDR = ENUM_SCANFUNCRETURN.FUNRETURNCODE_GETADDR,
        SCANRESULT_GETDISKHANDLE = ENUM_SCANFUNCRETURN.FUNRETURNCODE_GETDISKHANDLE,
        SCANRESULT_NOTENOUGHMEM = ENUM_SCANFUNCRETURN.FUNRETURNCODE_NOTENOUGHMEM,
        SCANRESULT_DRIVEFAIL = ENUM_SCANFUNCRETURN.FUNRETURNCODE_DRIVEFAIL,
        SCANRESULT_TIMEOUT = 6,
        SCANRESULT_UNKNOWN = 256
    }

    public enum QUERYFUNC_SMART
    {
        CAPABILITY = 1,
        TEST_PROGRESS = 2,
        INFORMATION_DATA = 3,
        INFORMATION_THRESHOLD = 4
    }

    public enum ENUM_DEVICETYPE
    {
        HDD = 1,
        ODD = 2,
        /// <summary>
        /// Unknown is 0, so an unset device type reads as Unknown.
        /// </summary>
        Unknown = 0
    }


    /// <summary>
    /// These values are plain indexes starting at 0, not GUIDs, so inserting a member shifts every
    /// later value.
    /// </summary>
    public enum DeviceInterfaceGUID : int
    {
        GUID_DEVINTERFACE_DISK = 0,
        GUID_DEVINTERFACE_CDROM,
        GUID_DEVINTERFACE_PARTITION,
        GUID_DEVINTERFACE_USB_HOST_CONTROLLER,
        GUID_DEVINTERFACE_USB_HUB,
        GUID_DEVINTERFACE_USB_DEVICE,
        GUID_DEVINTERFACE_NET,
        GUID_DEVINTERFACE_MONITOR,
        GUID_DEVINTERFACE_MOUSE,
        GUID_DEVINTERFACE_KEYBOARD,
        GUID_DEVINTERFACE_IMAGE,
        GUID_DEVINTERFACE_SYSTEM,
        GUID_DEVICE_BATTERY
    };

    /// <summary>
    /// Members take implicit values from 0 in the order listed, so reordering changes every stored
    /// number; UNKNOWN is last.
    /// </summary>
    public enum DeviceClass
    {
        PRINTQUEUE,
        IMAGE, // {6BDD1FC6-810F-11D0-BEC7-08002BE2092F} - Scanners, cameras, and similar devices (also device interface class)
        PRINTER, // {4D36E979-E325-11CE-BFC1-08002BE10318} - Printers
        WSDPRINTDEVICE, // {5E7AB835-70B8-11D3-84C5-00C04F8ECEA4} - WSD (Web Services for Devices) Print Devices
        SOFTWAREDEVICE, // {62F9C741-B25A-11D0-9FD2-00AA006C1FC3} - Modems
        SYSTEM, // {4D36E97D-E325-11CE-BFC1-08002BE10318} - System devices (such as the PIC or DMA controllers)
        HIDCLASS, // {745A17A0-74D3-11D0-B6FE-00A0C90F57DA} - HID (Human Interface Device) class 
        NET, // {4D36E972-E325-11CE-BFC1-08002BE10318} - Network adapters
        SENSOR, // {5175D334-C371-4806-B3BA-71FD53C9258D} - Sensors
        BATTERY, // {72631E54-78A4-11D0-BCF7-00AA00B7B32A} - Batteries on the system
        PROCESSOR, // {97FADB10-4E33-40AE-359C-8BEF029DBDD0} - Processors
        CDROM, // {4D36E965-E325-11CE-BFC1-08002BE10318} - CD-ROM drives
        DISKDRIVE, // {4D36E967-E325-11CE-BFC1-08002BE10318} - Disk drives (e.g., SCSI and IDE)
        HDC, // {4D36E96A-E325-11CE-BFC1-08002BE10318} - Hard disk controllers (e.g., ST-506)
        MOUSE, // {4D36E96F-E325-11CE-BFC1-08002BE10318} - Mice and other pointing devices
        KEYBOARD, // {4D36E96B-E325-11CE-BFC1-08002BE10318} - Keyboards
        USB, // {36FC9E60-C465-11CF-8056-444553540000} - Universal Serial Bus (USB) host controllers
        MEDIA, // {4D36E96C-E325-11CE-BFC1-08002BE10318} - Sound, video and game controllers
        AUDIOENDPOINT, // {C166523C-FE0C-4A94-A586-F1A80CFBBF3E}  - Audio rendering/capture endpoints
        /// <summary>
        /// BLUETOOTHVIRTUAL and BLUETOOTH carry the same GUID in their comments.
        /// </summary>
        BLUETOOTHVIRTUAL, // {E0CBF06C-CD8B-4647-BB8A-263B43F0F974 - windows bluetooth emulator
        BLUETOOTH, // {E0CBF06C-CD8B-4647-BB8A-263B43F0F974 - windows bluetooth
        MONITOR, // {E6F07B5F-EE97-4a90-B076-33F57BF4EAA7} - Monitors
        DISPLAY, // {4D36E96E-E325-11CE-BFC1-08002BE10318} - Display adapters (i.e., video cards)
        COMPUTER, // {4D36E966-E325-11CE-BFC1-08002BE10318} - Computer
        SCSIADAPTER, // {4D36E97B-E325-11CE-BFC1-08002BE10318} - SCSI adapters
        VOLUMESNAPSHOT, // {533C5B84-EC70-11D2-9505-00C04F79DEAF} - Volume shadow copies    
        VOLUME, // {71A27CDD-812A-11D0-BEC7-08002BE2092F} - Disk drive volumes
        UNKNOWN
    };

    /// <summary>
    /// Values are sequential indexes from 0, so the member order fixes each key's number.
    /// </summary>
    public enum PnPDevicePropertyKey : int
    {
        FriendlyName = 0,
        DeviceDescription,
        HardwareID,
        DeviceInstanceID,
        Manufacturer,
        DeviceClass,
        DeviceClassGuid,
        DeviceDriver,
        DevicePhysicalObjectName,
        DeviceServiceName,
        Enumerator,
        LocationInformation,
        ParentDeviceID
    }

    public struct PnPDeviceInterface
    {
        public Guid InterfaceClassGuid; // 確認與此裝置互動的軟體介面；在執行 SetupDiEnumDeviceInterfaces 時由呼叫端指定。
                                        // https://msdn.microsoft.com/zh-tw/library/windows/hardware/ff553426(v=vs.85).aspx
        public UInt32 flags; // 在此處設定下列位元與 SetupDiGetDeviceInterfaceDetail 的輸入與輸出參數。
                             // https://msdn.microsoft.com/zh-tw/library/windows/hardware/ff551012(v=vs.85).aspx
        public string DevicePath; // 裝置名稱 字串
        public PnPDevice Device;
    }


    public struct GETVERSIONINPARAMS
    {
        public byte bVersion;      // Binary driver version.
        public byte bRevision;     // Binary driver revision.
        public byte bReserved;     // Not used.
        public byte bIDEDeviceMap; // Bit map of IDE devices.
        public UInt32 fCapabilities; // Bit mask of driver capabilities.
        /// <summary>
        /// Four reserved 32-bit values, 16 bytes, follow fCapabilities.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public UInt32[] dwReserved; // For future use.
    }

    public struct IDEREGS
    {
        public byte bFeaturesReg;       // Used for specifying SMART "commands".
        public byte bSectorCountReg;    // IDE sector count register
        public byte bSectorNumberReg;   // IDE sector number register
        public byte bCylLowReg;         // IDE low order cylinder value
        public byte bCylHighReg;        // IDE high order cylinder value
        public byte bDriveHeadReg;      // IDE drive/head register
        public byte bCommandReg;        // Actual IDE command.
        public byte bReserved;          // reserved for future use.  Must be zero.
    }

    public struct SENDCMDINPARAMS
    {
        public UInt32 cBufferSize;       //  Buffer size in bytes
        public IDEREGS irDriveRegs;     //  Structure with drive register values.
        /// <summary>
        /// Drive number range 0 to 3 is carried over from the field's own comment.
        /// </summary>
        public byte bDriveNumber;       //  Physical drive number to send command to (0,1,2,3).
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public byte[] bReserved;        //  Bytes reserved
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public UInt32[] dwReserved;      //  DWORDS reserved
        /// <summary>
        /// SizeConst 1 marshals a single input byte; a command that needs a larger input buffer
        /// does not fit this layout.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
        public byte[] bBuffer;               //  Input buffer.
    };

    public struct DRIVERSTATUS
    {
        public byte bDriverError;   //  Error code from driver, or 0 if no error.
        public byte bIDEError;       //  Contents of IDE Error register.  Only valid when bDriverError is SMART_IDE_ERROR.
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public byte[] bReserved;        //  Reserved for future expansion.
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public int[] dwReserved;        //  Reserved for future expansion.
    }

    public struct SENDCMDOUTPARAMS
    {
        public int cBufferSize;         //  Size of bBuffer in bytes
        /// <summary>
        /// This field is private, so callers cannot read driver or IDE error codes through this
        /// struct.
        /// </summary>
        private DRIVERSTATUS DriverStatus;  //  Driver status structure.
        /// <summary>
        /// ByValArray with SizeConst 512 fixes the marshalled buffer at 512 bytes, so a read that
        /// returns more data is truncated on the managed side.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 512)]
        public byte[] bBuffer;               //  Buffer of arbitrary length in which to store the data read from the drive.
    };

    /// <summary>
    /// The default packing aligns DataBufferOffset as the native header does, at offset 20 in a
    /// 32-bit process and 24 in a 64-bit one.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct ATA_PASS_THROUGH_DIRECT_EX
    {
        /// <summary>
        /// Length is expected to hold the marshalled size of this header.
        /// </summary>
        public ushort Length;
        public ushort AtaFlags;
        public byte PathId;
        public byte TargetId;
        public byte Lun;
        public byte ReservedAsUchar;
        public uint DataTransferLength;
        public uint TimeOutValue;
        public uint ReservedAsUlong;
        /// <summary>
        /// IntPtr is 4 bytes in a 32-bit process and 8 in a 64-bit one, so the struct size depends
        /// on the process bitness.
        /// </summary>
        public IntPtr DataBufferOffset;
        /// <summary>
        /// PreviousTaskFile and CurrentTaskFile are each exactly 8 bytes, one per register in the
        /// same order as IDEREGS.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public byte[] PreviousTaskFile;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public byte[] CurrentTaskFile;
    }

 
       /// <summary>
       /// Without a StructLayout attribute this struct uses the default sequential layout, so
       /// padding may appear between the header and the data array.
       /// </summary>
       public struct ATAIdentifyDeviceQuery
    {
        public ATA_PASS_THROUGH_DIRECT_EX header;
        /// <summary>
        /// 256 UInt16 words make 512 bytes of identify data placed directly after the header.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
        public UInt16[] data;
    }


    public delegate void HDDInfoUpdateEventHandler(object source, DiskSCSIInfo e);
}
