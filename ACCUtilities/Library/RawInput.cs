using System;

namespace Library
{
    /// <summary>HID usage pages of RAWINPUTDEVICE; 16-bit as in the native struct.</summary>
    public enum HIDUsagePage : ushort
    {
        Undefined = 0x00,
        Generic = 0x01,
        Simulation = 0x02,
        VR = 0x03,
        Sport = 0x04,
        Game = 0x05,
        Keyboard = 0x07,
        LED = 0x08,
        Button = 0x09,
        Ordinal = 0x0A,
        Telephony = 0x0B,
        Consumer = 0x0C,
        Digitizer = 0x0D,
        VendorDefinedBegin = 0xFF00
    }

    /// <summary>HID usages of the Generic page; 16-bit as in the native struct.</summary>
    public enum HIDUsage : ushort
    {
        Undefined = 0x00,
        Pointer = 0x01,
        Mouse = 0x02,
        Joystick = 0x04,
        Gamepad = 0x05,
        Keyboard = 0x06,
        Keypad = 0x07,
        SystemControl = 0x80
    }

    /// <summary>RI_MOUSE_* button flags of RAWMOUSE.</summary>
    [Flags]
    public enum RawMouseButtons : ushort
    {
        None = 0,
        LeftDown = 0x0001,
        LeftUp = 0x0002,
        RightDown = 0x0004,
        RightUp = 0x0008,
        MiddleDown = 0x0010,
        MiddleUp = 0x0020,
        Button4Down = 0x0040,
        Button4Up = 0x0080,
        Button5Down = 0x0100,
        Button5Up = 0x0200,
        MouseWheel = 0x0400
    }

    /// <summary>RI_KEY_* flags of RAWKEYBOARD.</summary>
    [Flags]
    public enum RawKeyboardFlags : ushort
    {
        KeyMake = 0,
        KeyBreak = 1,
        KeyE0 = 2,
        KeyE1 = 4
    }

    /// <summary>The OEM SMBIOS type 172 table: its revision and the functions it reports.</summary>
    public class _SMBIOS172
    {
        public string Revision = "0.0";
        public bool IsFunctionSupport;
        public _FunctionSupport FunctionSupport = new _FunctionSupport();

        public class _FunctionSupport
        {
            public string iRST;
            public string WirelessConnection;
            public string HDDCacheSolution;
            public string LANConnection;
            public string RAIDMode;
            public string SecondBattery;
        }
    }
}
