using System;
using System.Runtime.InteropServices;

namespace Library
{
    #region WMI Definition

    // From the D2D document, Nov.07, 2012, WMI Technical Reference, 3.0.0
    // Be aware of the order of each option.
    // And NOT allow to change value

    public enum WMIEventType
    {
        /// <summary>
        /// Values 9 and 10 have no member. Casting either one gives an unnamed value instead of
        /// throwing.
        /// </summary>
        GenerateHotkey = 1,
        HotkeyBreak = 2,
        GraphicSwitch = 3,
        BrightnessChange = 4,
        Sensor = 5,
        Thermal = 6,
        GamingHotkey = 7,
        ACstatus = 8,
        BatteryCalibration = 11
    };

    public enum WMIEventType_AlririoGenericEvent
    {
        SystemHealthMonitorEvent = 1
    }


    // 1: Generate Hotkey Event define as below
    public enum ApplicationHotkey : int
    {
        /// <summary>
        /// Each member here and in the hotkey enums below is a single bit, so one mask can hold
        /// several keys. Test with &amp;, not ==. Without [Flags], ToString on a combined value
        /// prints only the number.
        /// </summary>
        H_BACKUP =          1 << 0,
        H_ARACADE =         1 << 1,
        H_PKEY =            1 << 2,
        H_SOCAILNNETWORK =  1 << 3,
        H_HELP =            1 << 4,
        H_INSTANTVIEW =     1 << 5,
        H_QUICK =           1 << 6,
        H_EMAIL =           1 << 7,
    };

    public enum CommunicationHotkey : int
    {
        /// <summary>
        /// Bits 1 to 5, 9, 10 and 13 are unassigned. For example, H_WIFI | H_BT gives 0x801.
        /// </summary>
        H_WIFI =          1 << 0,
        H_3G =            1 << 6,         // Installed if BIOS support
        H_WIMAX =         1 << 7,         // Installed if BIOS support
        H_LTE =           1 << 8,         // Installed if BIOS support
        H_BT =            1 << 11,        // Installed if BIOS support
        H_NFC =           1 << 12,        // Installed if BIOS support
        H_RF =            1 << 14,        // Installed if BIOS support
    };

    public enum DisplayHotkey : int
    {
        H_BRIGHTNESSUP =        1 << 0,
        H_BRIGHTNESSDOWN =      1 << 1,
        H_BACKLIGHTONOFF =      1 << 2,
        H_DISPLAYSWITCH =       1 << 3,         // Installed if NA project
        H_BACKLIGHTONOFF2 =     1 << 4,         // Installed if BIOS support
        H_DISPLAYSIGNALONOFF =  1 << 5,         // Installed if BIOS support
        H_DISPLAYSIGNALONOFF2 = 1 << 6,         // Installed if BIOS support
        /// <summary>
        /// Bit 7 is skipped, so the second brightness pair sits at bits 8 and 9.
        /// </summary>
        H_BRIGHTNESSUP2  =      1 << 8,         // Installed if BIOS support
        H_BRIGHTNESSDOWN2 =     1 << 9,         // Installed if BIOS support
    };

    public enum MediaHotkey : int
    {
        H_VOLUMEUP =        1 << 0,         // Installed if BIOS support
        H_VOLUMEDOWN =      1 << 1,         // Installed if BIOS support
        H_MUTE =            1 << 2,         // Installed if BIOS support
        H_PLAY_PAUSE =      1 << 3,
        H_STOP =            1 << 4,
        H_PREVIOUS =        1 << 5,
        H_NEXT =            1 << 6,
        H_MICORPHONE =      1 << 7,
    };

    public enum OtherHotkey : int
    {
        H_ODD =                 1 << 0,
        H_TOUCHPAD =            1 << 1,         // Installed if BIOS support
        H_SLEEP =               1 << 2,         // Installed if BIOS support
        H_KBBACKLIGHT =         1 << 3,         // Installed if LAPTOP project
        H_POWERSMART =          1 << 4,         // Installed if BIOS support
        H_TPDUALMODE =          1 << 5,         // Installed if BIOS support
        H_KEYBOARD =            1 << 6,         // Installed if NA project
        H_USBCHARGE =           1 << 7,         // Installed if 3rd BIOS support
        H_ROTATION =            1 << 8,         // Installed if convertible
        H_LCDROTATION =         1 << 9,         // Installed if BIOS support
        H_ADAPTIVEKBBKLIGHT =   1 << 10,        // Installed if BIOS support
        H_TOUCHPANEL =          1 << 11,        // Installed if BIOS support
    };

    // 5: Sensor Event define as below
    public enum SensorType
    {
        /// <summary>
        /// S_UsageMode is 0 and cannot be tested as a bit. The other members are single bits.
        /// </summary>
        S_UsageMode = 0x00,
        S_GSensor = 0x01,
        S_IODoorSensor = 0x02,
        S_LEGOEvent = 0x04,
        S_HallSensor = 0x08
    };

    public enum SensorOption
    {
        SensorMode = 0x00,
        GSensor = 0x01,
        HallSensor = 0x02,
        ALSSensor = 0x08
    }

    public enum SensorUsageMode
    {
        /// <summary>
        /// Single bits from 0x01 to 0x40, so all seven modes fit in one byte mask.
        /// </summary>
        Laptop = 0x01,
        NonDiscreteTablet = 0x02,
        DiscreteTablet = 0x04,
        Stand = 0x08,
        Tent = 0x10,
        Floating = 0x20,
        Viewing = 0x40
    }

    public enum GSensorMode
    {
        /// <summary>
        /// Sequential codes starting at 0x10, not bit flags, so compare them with ==.
        /// </summary>
        Landscape = 0x10,
        Portait = 0x11,
        LandscapeFlipped = 0x12,
        PortaitFlipped = 0x13
    }

    public enum LEGOSensorMode
    {
        LEGODeviceUndock = 0x01,
        LEGODeviceDock = 0x02
    }

    public enum HallSensorMode
    {
        /// <summary>
        /// LidOpen is 0, so an unset HallSensorMode field reads as LidOpen.
        /// </summary>
        LidOpen = 0x0,
        LidClose = 0x1
    }

    public enum IODoorSensorMode
    {
        /// <summary>
        /// Port bits and door bits share one byte-wide mask, from 0x01 to 0x80.
        /// </summary>
        USB20Port = 0x01,
        USB30Port = 0x02,
        HDMI = 0x04,
        Thunderbolt = 0x08,
        OtherResistance = 0x10,
        DoorOpen = 0x20,
        DoorClose = 0x40,
        DoorOpenForCooling = 0x80
    }

    // 8: AC Status Event define as below
    public enum ACStatusFunction
    {
        //When system is power off, AC status shall be no AC.
        NoAC = 0,
        _1AC = 1,
        _2AC = 2,
    };

    // 11: Battery Calibration Event define as below
    public enum BatteryCalibrationFunction
    {
        /// <summary>
        /// Stop is 0, so an unset value reads as Stop.
        /// </summary>
        Stop = 0,
        Finish = 1
    }

    #endregion WMI Definition

    #region Direct Method Definition

    /// <summary>
    /// Field order must mirror the native RAWINPUTDEVICE passed to RegisterRawInputDevices.
    /// Sequential layout keeps the declared order.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct RAWINPUTDEVICE
    {
        public HIDUsagePage UsagePage;
        public HIDUsage Usage;
        public RawInputDeviceFlags Flags;
        public IntPtr WindowHandle;
    }

    [Flags]
    public enum RawInputDeviceFlags
    {
        None = 0,
        Remove = 0x00000001,
        Exclude = 0x00000010,
        PageOnly = 0x00000020,
        /// <summary>
        /// 0x30 contains the Exclude and PageOnly bits, so HasFlag(PageOnly) is also true for
        /// NoLegacy.
        /// </summary>
        NoLegacy = 0x00000030,
        InputSink = 0x00000100,
        /// <summary>
        /// CaptureMouse and NoHotKeys share 0x200. Win32 applies the first to mouse registrations
        /// and the second to keyboard registrations.
        /// </summary>
        CaptureMouse = 0x00000200,
        NoHotKeys = 0x00000200,
        AppKeys = 0x00000400
    }

    /// <summary>
    /// Size is the byte count of the whole raw input packet, header included.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct RAWINPUTHEADER
    {
        public RawInputType Type;
        public Int32 Size;
        public IntPtr Device;
        public IntPtr wParam;
    }


    public enum RawInputType
    {
        Mouse = 0,
        Keyboard = 1,
        HID = 2
    }

    public enum RawInputCommand
    {
        /// <summary>
        /// uiCommand values for GetRawInputData. Input copies the full packet, Header copies only
        /// the RAWINPUTHEADER.
        /// </summary>
        Input = 0x10000003,
        Header = 0x10000005
    }

    /// <summary>
    /// Flags is a ushort, so two padding bytes come before _Data to align its UInt32 at offset 4.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct RAWINPUTMOUSE
    {
        public RawMouseFlags Flags;
        public _Data Data;
        public UInt32 RawButtons;
        public Int32 LastX;
        public Int32 LastY;
        public UInt32 ExtraInformation;

        /// <summary>
        /// ButtonFlags shares offset 0 with Buttons, and ButtonData sits at offset 2, so on
        /// little-endian ButtonData is the high 16 bits of Buttons. ButtonData is unsigned: a wheel
        /// step of -120 reads as 65416, and casting to Int16 restores the sign.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        public struct _Data
        {
            // Useful if you only need bit flags.
            [FieldOffset(0)]
            public UInt32 Buttons;

            // Most devices will have 1 of these as
            // bitfields, so use these when dealing
            // with it as IntPtrs.
            [FieldOffset(0)]
            public RawMouseButtons ButtonFlags;

            // These are useful for mouse wheel
            // movements.
            [FieldOffset(2)]
            public UInt16 ButtonData;
        }
    }

    /// <summary>
    /// Field order must mirror the native RAWKEYBOARD.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct RAWINPUTKEYBOARD
    {
        public Int16 MakeCode;
        public RawKeyboardFlags Flags;
        public Int16 Reserved;
        public UInt16 VirtualKey;
        public UInt32 Message;
        public Int32 ExtraInformation;
    }

    /// <summary>
    /// Size is the number of bytes per HID report and Count is the number of reports. For example,
    /// Size 8 and Count 3 give 24 bytes of report data.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct RAWINPUTHID
    {
        public Int32 Size;
        public Int32 Count;
        public IntPtr Data;
    }

    [Flags]
    public enum RawMouseFlags : ushort
    {
        /// <summary>
        /// MoveRelative is 0, so HasFlag(MoveRelative) is always true. Check that MoveAbsolute is
        /// clear instead.
        /// </summary>
        MoveRelative = 0,
        MoveAbsolute = 1,
        VirtualDesktop = 2,
        AttributesChanged = 4
    }

    /// <summary>
    /// Values 1 and 2 each carry two names, so ToString and Enum.Parse cannot tell which group a
    /// value belongs to.
    /// </summary>
    public enum FanControlMethod
    {
        SwitchFanTable = 0,
        ActiveDustBlowerImmediateClean = 1,
        ActiveDustBlowerDCModeSupport = 2,

        //After install SetFanControl, new method for install switch fan capability/current status and dustblow capability/current status.
        ActiveDustBlowerCapability = 1,
        SwitchFanTableCurrentStatus = 2,
        ActiveDustBlowerCurrentStatus = 3
    }

    /// <summary>
    /// Codes 0x05, 0x08 and 0x0F have no member, and any unlisted code casts to an unnamed value.
    /// </summary>
    public enum BootDeviceTable
    {
        // 001 :  HDD
        FirstHDD = 0x01,

        // 002 :  ODD
        CDDVDDrive = 0x02,

        // 003 :  SCSI
        SCSI = 0x03,

        // 004 :  D2DRecovery
        D2DRecovery = 0x04,

        // 006 :  PC-MICA
        PCMICA = 0x06,

        // 007 :  Network
        Network = 0x07,

        // 009 :  1394-CD-ROM
        _1394CDROM = 0x09,

        // 00A :  USB HDD
        USBHDD = 0x0A,

        // 00B :  USB CD-ROM
        USBCDROM = 0x0B,

        // 00C :  USB Floppy
        USBFloppy = 0x0C,

        // 00D :  USB KEY
        USBKey = 0x0D,

        // 00E :  2nd HDD
        SecondHDD = 0x0E,

        // 010 :  USB other devices
        USBOtherDevices = 0x10,

        // 011 :  USB To GO
        USBToGO = 0x11,

        // 012 :  IPV6
        IPV6 = 0x12,

        // 013 :  Windows Boot Manager
        WindowsBootManager = 0x13,

        //  In case of that, BIOS can't display the boot device.
        // 014 :  Other Boot-able Devices
        OtherBootableDevices = 0x14
    }

    public enum DeviceIDTable
    {
        /// <summary>
        /// The numbers in these comments are decimal, unlike the hex codes in BootDeviceTable, so
        /// eSATA 13 is 0x0D.
        /// </summary>
        ExternalUSB = 1,
        // 02 : USB Card Rader
        USBCardReader = 2,
        // 03 : 3G
        _3G = 3,
        // 04 : WiFi
        WiFi = 4,
        // 05 : LAN
        LAN = 5,
        // 06 : Bluetooth
        Bluetooth = 6,
        // 07 : TPM
        TPM_TCM = 7,
        // 08 : Camera
        Camera = 8,
        // 09 : Audio
        Audio = 9,
        // 10 : ODD
        ODD = 10,
        // 11 : Finger print reader
        FingerprintReader = 11,
        // 12 : WiMax
        WiMax = 12,
        // 13 : eSATA
        eSATA = 13
    }

    /// <summary>
    /// Value 10 is unassigned. Each HealthMonitor_ item is (item &lt;&lt; 8) | 0x10, so CPUFAN
    /// 0x210 is item 2 of the HealthMonitor method.
    /// </summary>
    public enum BIOSOption
    {
        // BIOS Option Type      
        // For common method         
        D2DStatus = 1,
        BootOSType = 2,
        iFFSTimer = 3,
        SystemProtectMode = 4,
        WiFiPowerStatus = 5,
        WakeOnLAN = 6,
        WakeOnWLAN = 7,
        LEGO = 8,
        OSPowerPlanStatus = 9,
        SetRecoveryMode = 11,
        BootModeType = 12,

        // For alririo generic method 
        HealthMonitor = 0x10,
        HealthMonitor_SysFAN = 0x110,
        HealthMonitor_CPUFAN = 0x210,
        HealthMonitor_SysTemperatureLED = 0x310,
        HealthMonitor_CPUTemperatureLED = 0x410,
        HealthMonitor_MemLED = 0x510,
        HealthMonitor_HDDLED = 0x610,
        HealthMonitor_NvMELED = 0x710
    }

    /// <summary>
    /// Uses the same item numbering as BIOSOption but with low byte 0x01. EMMCLED 0x801 exists only
    /// here.
    /// </summary>
    public enum BIOSOption_AlririoGenericMethod
    {
        HealthMonitor = 0x01,
        HealthMonitor_SysFAN = 0x101,
        HealthMonitor_CPUFAN = 0x201,
        HealthMonitor_SysTemperatureLED = 0x301,
        HealthMonitor_CPUTemperatureLED = 0x401,
        HealthMonitor_MemLED = 0x501,
        HealthMonitor_HDDLED = 0x601,
        HealthMonitor_NvMELED = 0x701,
        HealthMonitor_EMMCLED = 0x801
    }

    public enum BatteryInformationIndex
    {
        /// <summary>
        /// Indices are not contiguous. The AC items start at 0xA0 and CriticalBatteryPercentage
        /// sits at 0xB0.
        /// </summary>
        BatteryMode = 3,
        Temperature = 8,
        Voltage = 9,
        Current = 10,
        RemainingCapacity = 15,
        CycleCount = 23,
        DesignCapacity = 24,
        DesignVoltage = 25,
        ManufactureDate = 27,
        SerialNumber = 28,
        ACVoltag = 0xA0,
        ACCurrent = 0xA1,
        CriticalBatteryPercentage = 0xB0
    }

    public enum DriverPort
    {
        /// <summary>
        /// NvMe codes put the port number in the low nibble under 0xA, so NvMEP3 is 0xA3.
        /// </summary>
        SATAP1 = 0x01,
        SATAP2 = 0x02,
        SATAP3 = 0x03,
        SATAP4 = 0x04,
        SATAP5 = 0x05,
        SATAP6 = 0x06,
        NvMEP1 = 0xA1,
        NvMEP2 = 0xA2,
        NvMEP3 = 0xA3,
        NvMEP4 = 0xA4
    }

    public enum DriverPort_NB
    {
        /// <summary>
        /// Each code is the port number plus one. One code covers both the SATA and the NVMe port
        /// of that index, so the value alone does not say which bus is meant.
        /// </summary>
        SATAP0_NvMEP0 = 0x01,
        SATAP1_NvMEP1 = 0x02,
        SATAP2_NvMEP2 = 0x03,
        SATAP3_NvMEP3 = 0x04,
        SATAP4_NvMEP4 = 0x05,
        SATAP5_NvMEP5 = 0x06,
        EMMC = 0xB1
    }

    public enum DeviceType
    {
        /// <summary>
        /// Sequential codes, not bits, so a value names exactly one device.
        /// </summary>
        D_GPU = 0x01,
        D_LAN = 0x02,
        D_CardRader = 0x03,
        D_CCD = 0x04,
        D_Audio = 0x05,
        D_FingerPrint = 0x06,
        D_WirelessLAN = 0x07,
        D_BT = 0x08,
        D_WiMax = 0x09,
        D_3G = 0x0A,
        D_TouchPad = 0x0B,
        D_TVTunerCard = 0x0C,
        D_TPMTCM = 0x0D,
        D_GSensor = 0x0E,
        D_SmartCad = 0x0F,
        D_NFC = 0x10,

        D_PrecisionTouchPad = 0x11
    }

    /// <summary>
    /// Bit groups are: Misc in bits 0 to 4, security at bit 10, media in bits 14 to 18, and
    /// communication in bits 24 to 29.
    /// </summary>
    public enum CustonizationBitmap : uint
    {
        Misc_TenderVersion = 0x00000001,
        Misc_AdminPassword = 0x00000002,
        Misc_BootSequence = 0x00000004,
        Misc_SplashLogo = 0x00000008,
        Misc_ExpressCard = 0x00000010,

        Secutity_FingerPrinter = 0x00000400,

        Media_Audio = 0x00004000,
        Media_Camera = 0x00008000,
        Media_ODD = 0x00010000,
        Media_USB = 0x00020000,
        Media_CardReader = 0x00040000,

        C_InternalLAN = 0x01000000,
        C_Bluetooth = 0x02000000,
        C_WiFi = 0x04000000,
        C_3G = 0x08000000,
        C_WiMax = 0x10000000,
        C_NFC = 0x20000000

    }

    public enum AlririoGetDiagnosticCommand : uint
    {
        /// <summary>
        /// Get and Set commands 1 and 2 name the same test. For command n, DiagnosticCapability
        /// uses bit 1 &lt;&lt; (n - 1).
        /// </summary>
        GetAlririoDiagnosticCapability =       0,
        GetAlririoMemoryDiagnosticResult =     1,
        GetAlririoHDDDiagnosticResult =        2
    }

    public enum AlririoSetDiagnosticCommand : uint
    {
        ClearDiagnosticLog =            0,
        SetAlririoMemoryDiagnostic =       1,
        SetAlririoHDDDiagnostic =          2
    }

    public enum DiagnosticCapability : uint
    {
        AlririoMemoryDiagnosticSupported =     0x01,
        AlririoHDDDiagnosticSupported =        0x02
    }

    public enum AlririoDiagnosticSubFunction : uint
    {
        //return the last test status
        Default = 0x00000000,

        //execute full (extensive) test
        FullTest = 0x00000001,

        //execute quick test
        QuickTest = 0x00000002
    }

    /// <summary>
    /// Automatic is 0, so an unset PowerPlan reads as automatic management.
    /// </summary>
    public enum PowerPlan  // AlririoPowerPlanFunction
    {
        //本機使用自動管理模式
        Automatic = 0,
        //本機使用高效率模式
        //           Levels 14, 24, 34:
        //                GPU (CPU Render Power Gating, 3D Power Gating)，
        //                CPU (Disable AFC, CC6 Enable), 
        //                Speed (100ms Clock)
        HighPerformance = 1,
        //本機使用節省電量模式
        //           Levels 15, 25, 35:
        //                GPU (MS/GaudPG/GreenSyncPG)，
        //                CPU (Disable C1E, CC6 Enable)，
        //                Speed (1s Clock)
        PowerSaver = 0x02,

    }

    #endregion Direct Method Definition
}
