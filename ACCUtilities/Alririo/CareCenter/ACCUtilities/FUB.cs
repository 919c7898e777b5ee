/*
 * Reads a short marker text either from a firmware environment variable or from a fixed disk
 * sector, and returns it in one normalized form. GetFUBString first has EnablePriv enable the
 * system-environment privilege in the process token. It then probes the firmware API to choose a
 * source: on UEFI it reads the named variable into a 512-byte buffer, otherwise it reads 512 bytes
 * at offset 8192 of physicaldrive0. Both paths pass the bytes through readToNull, turn CRLF pairs
 * into commas and apply the same prefix and 32-character checks. The class keeps no state between
 * calls.
 */
using System;
using System.Management;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace Alririo.CareCenter.ACCUtilities
{
    /// <summary>
    /// Reads the firmware update marker. Every path returns a string starting with "[FUB],FUB=",
    /// and the two fallback values end in EMPTY (nothing stored) or ERROR (a failed read).
    /// </summary>
    public static class FUB
    {
        private const short FILE_ATTRIBUTE_NORMAL = 0x80;
        private const short INVALID_HANDLE_VALUE = -1;
        private const uint GENERIC_READ = 0x80000000;
        private const uint GENERIC_WRITE = 0x40000000;
        private const uint FILE_SHARE_READ = 0x1;
        private const uint FILE_SHARE_WRITE = 0x2;
        private const uint CREATE_NEW = 0x1;
        private const uint CREATE_ALWAYS = 0x2;
        private const uint OPEN_EXISTING = 0x3;
        private const uint FILE_BEGIN = 0x0;
        private const uint FILE_CURRENT = 0x1;
        private const uint FILE_END = 0x2;
        private const string ErrorFubdlr = "ERROR";
        private const string EmptyFubdlr = "EMPTY";

        private const int SE_PRIVILEGE_ENABLED = 0x02;
        private const int TOKEN_QUERY = 0x008;
        private const int TOKEN_ADJUST_PRIVILEGES = 0x020;

        /// <summary>
        /// EnablePriv looks up and enables this privilege; Windows lets a process read firmware
        /// environment variables only while it is enabled in the process token.
        /// </summary>
        private const string SE_SYSTEM_ENVIRONMENT_NAME = "SeSystemEnvironmentPrivilege";
        private const string VARIABLE_NAME = "FUB";
        /// <summary>
        /// A firmware variable is identified by this name together with this vendor GUID, so
        /// changing either one reads a different variable.
        /// </summary>
        private const string VARIABLE_GUID = "{1DD54778-F3EA-11E0-AF9A-84914824019B}";

        /// <summary>
        /// Mirrors a token-privileges block with one entry: a 4-byte count, an 8-byte LUID and
        /// 4-byte attributes. Pack = 1 keeps the LUID at offset 4 with no padding, 16 bytes in all.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct TokPriv1Luid
        {
            public int Count;
            public long Luid;
            public int Attr;
        }

        [DllImport("Kernel32.dll")]
        private static extern IntPtr CreateFile(string fileName,uint accessFlag, uint shareMode,IntPtr security, uint createFlag, uint attributeFlag,IntPtr tempfile  );

        [DllImport("Kernel32.dll")]
        private static extern bool ReadFile(IntPtr handle, [Out] byte[] buffer, uint bufferLength, ref uint length, IntPtr overLapped);

        [DllImport("Kernel32.dll")]
        private static extern bool CloseHandle(IntPtr handle);

        [DllImport("Kernel32.dll")]
        private static extern uint SetFilePointer(IntPtr handle, int offset, IntPtr distance, uint flag);

        /// <summary>
        /// SetLastError = true makes the marshaller keep the Win32 error code, which GetFUBString
        /// reads with Marshal.GetLastWin32Error right after its probe call.
        /// </summary>
        [DllImport("Kernel32.dll", SetLastError = true)]
        private static extern uint GetFirmwareEnvironmentVariable(string name, string guid, IntPtr outBuffer, int outBufferSize);

        [DllImport("Kernel32.dll")]
        private static extern uint GetLastError();

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool AdjustTokenPrivileges(IntPtr htok, bool disall, ref TokPriv1Luid newst, int len, IntPtr prev, IntPtr relen);

        [DllImportAttribute("kernel32.dll")]
        private static extern IntPtr GetCurrentProcess();

        [DllImportAttribute("advapi32.dll", SetLastError = true)]
        private static extern bool OpenProcessToken(IntPtr h, int acc, ref IntPtr phtok);

        [DllImportAttribute("advapi32.dll", SetLastError = true)]
        private static extern bool LookupPrivilegeValue(string host, string name, ref long pluid);

        /// <summary>
        /// Maps each byte to the char with the same code and drops every null byte wherever it
        /// occurs, so the bytes 'A', 0, 'B' give "AB". An all-zero buffer gives an empty string.
        /// </summary>
        private static string readToNull(byte[] _byteArray)
        {
            LogDebug.Log.t("LiveUpdate.FUB::readToNull()");
            string result = string.Empty;

            for (int i = 0; i < _byteArray.Length; i++)
            {
                if (Convert.ToChar(_byteArray[i]) != '\0')
                {
                    result += Convert.ToChar(_byteArray[i]).ToString();
                }
            }
            return result;
        }

        /// <summary>
        /// Returns 0 on success, the Win32 error code when a token call fails, and UInt32.MaxValue
        /// when an exception is thrown. GetFUBString checks only for 0.
        /// </summary>
        private static uint EnablePriv()
        {
            LogDebug.Log.t("LiveUpdate.FUB::EnablePriv()");
            uint result = UInt32.MaxValue;

            try
            {
                IntPtr htok = IntPtr.Zero;
                long luid = 0;
                TokPriv1Luid tp;

                if (!OpenProcessToken(GetCurrentProcess(), TOKEN_QUERY | TOKEN_ADJUST_PRIVILEGES, ref htok))
                {
                    uint le = (uint)Marshal.GetLastWin32Error();
                    //OpenProcessToken() failed
                    return le;
                }

                // A null host name looks the privilege up on the local system. The token handle is
                // closed before this failure return.
                if (!LookupPrivilegeValue(null, SE_SYSTEM_ENVIRONMENT_NAME, ref luid))
                {
                    CloseHandle(htok);
                    uint le = (uint)Marshal.GetLastWin32Error();
                    //LookupPrivilegeValue() failed
                    return le;
                }

                tp.Count = 1;
                tp.Luid = luid;
                tp.Attr = SE_PRIVILEGE_ENABLED;

                if (!AdjustTokenPrivileges(htok, false, ref tp, 0, IntPtr.Zero, IntPtr.Zero))
                {
                    CloseHandle(htok);
                    uint le = (uint)Marshal.GetLastWin32Error();
                    //AdjustTokenPrivileges() failed
                    return le;
                }
                else
                {
                    CloseHandle(htok);
                    result = 0;
                }
            }
            catch (Exception ex)
            {
                LogDebug.Log.d("LiveUpdate.FUB::EnablePriv()", ex);
                result = UInt32.MaxValue;
            }

            return result;
        }

        public static string GetFUBString()
        {
            LogDebug.Log.t("LiveUpdate.FUB::GetFUBString()");
            string FUBDLRString = string.Empty;

            bool isUEFI = false;

            try
            {
                // The firmware probe runs only after the privilege is enabled. If EnablePriv
                // returns anything but 0, or an exception is thrown, the disk-sector path is used.
                if (EnablePriv() == 0)
                {
                    // This call is made only for the error code it leaves behind; its return value
                    // is ignored.
                    GetFirmwareEnvironmentVariable(string.Empty, "{00000000-0000-0000-0000-000000000000}", IntPtr.Zero, 0);
                    uint error = (uint)Marshal.GetLastWin32Error();
                    // Windows reports error code 1 (ERROR_INVALID_FUNCTION) when the firmware has
                    // no UEFI variable support, so that code selects the disk path. Any other
                    // code, including a not-found error, is taken as UEFI.
                    if (error == 0x1)
                    {
                        isUEFI = false;
                    }
                    else
                    {
                        isUEFI = true;
                    }
                }
                else
                {
                    isUEFI = false;
                }
            }
            catch (Exception ex)
            {
                LogDebug.Log.d("LiveUpdate.FUB::GetFUBString()", ex);
                isUEFI = false;
            }

            if (isUEFI)
            {
                try
                {
                    //Read from UEFI
                    LogDebug.Log.d("LiveUpdate.FUB::GetFUBString(): isUEFI == true.");

                    Byte[] readProfile = new byte[512];

                    Array.Clear(readProfile, 0, 512);

                    IntPtr buffer = Marshal.AllocHGlobal(512);

                    // The zeroed array is copied into the unmanaged buffer, so any bytes the
                    // firmware does not write stay null and readToNull drops them.
                    Marshal.Copy(readProfile, 0, buffer, 512);
                    // Returns the number of bytes written, or 0 when the read fails, for instance
                    // when the variable is missing or larger than 512 bytes.
                    uint readLength = GetFirmwareEnvironmentVariable(VARIABLE_NAME, VARIABLE_GUID, buffer, 512);
                    Marshal.Copy(buffer, readProfile, 0, 512);
                    FUBDLRString = readToNull(readProfile);
                    // Stored bytes "[FUB],FUB=ABC\r\n" become "[FUB],FUB=ABC,", which is 14
                    // characters and passes the checks below.
                    FUBDLRString = FUBDLRString.Replace("\r\n", ",");

                    // A failed read leaves the buffer all null, so this EMPTY value is then
                    // overwritten with ERROR by the readLength test below. EMPTY survives only
                    // when a successful read returned only null bytes.
                    if (FUBDLRString == string.Empty)
                    {
                        FUBDLRString = "[FUB],FUB=EMPTY,";
                    }

                    // After line breaks are replaced, anything longer than 32 characters or
                    // lacking the prefix is reported as ERROR, and so is a failed read (0 bytes).
                    if ((FUBDLRString.Contains("[FUB],FUB=") == false) || (FUBDLRString.Length > 32) || (readLength == 0))
                    {
                        FUBDLRString = "[FUB],FUB=ERROR,";
                    }
                    Marshal.FreeHGlobal(buffer);
                }
                catch (Exception ex)
                {
                    LogDebug.Log.d("LiveUpdate.FUB::GetFUBString()", ex);
                    FUBDLRString = "[FUB],FUB=ERROR,";
                }
            }
            else
            {
                try
                {
                    LogDebug.Log.d("LiveUpdate.FUB::GetFUBString(): isUEFI == false.");
                    IntPtr handle = CreateFile("\\\\.\\physicaldrive0", GENERIC_READ, FILE_SHARE_READ, IntPtr.Zero, OPEN_EXISTING, 0, IntPtr.Zero);

                    byte[] tempVariable = new byte[512];
                    uint actualReadBytes = 0;

                    // Moves to byte offset 8192, which is 16 whole 512-byte sectors from the
                    // start, before reading one 512-byte block.
                    SetFilePointer(handle, 8192, IntPtr.Zero, FILE_BEGIN);
                    // The read fails too when the drive could not be opened (an invalid handle).
                    bool bRead = ReadFile(handle, tempVariable, 512, ref actualReadBytes, IntPtr.Zero);
                    CloseHandle(handle);

                    FUBDLRString = readToNull(tempVariable);
                    FUBDLRString = FUBDLRString.Replace("\r\n", ",");

                    if (FUBDLRString == string.Empty)
                    {
                        FUBDLRString = "[FUB],FUB=EMPTY,";
                    }

                    // These are the same tests as on the UEFI path, with a failed ReadFile in
                    // place of a zero length. An EMPTY result, "[FUB],FUB=EMPTY," at 16
                    // characters, passes them and is returned as is.
                    if ((FUBDLRString.Contains("[FUB],FUB=") == false) || (FUBDLRString.Length > 32) || (bRead == false))
                    {
                        FUBDLRString = "[FUB],FUB=ERROR,";
                    }
                }
                catch
                {
                    FUBDLRString = "[FUB],FUB=ERROR,";
                }
            }

            LogDebug.Log.d("LiveUpdate.FUB::GetFUBString(): FUBDLRString = " + FUBDLRString);
            return FUBDLRString;
        }
    }
}
