/*
 * Holds numeric Win32 window message identifiers as integer constants.
 */
using System.Windows;

namespace CommLib
{
    public static class Win32WindowMsg
    {
        public const int WM_USER = 0x0400;
        public const int WM_CLOSE = 0x0010;
        public const int WM_COPYDATA = 0x004A;
    }
}
