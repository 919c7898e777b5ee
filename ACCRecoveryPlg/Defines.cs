/*
 * Declares shared enums for crypt results, install phases, preload status and validation methods,
 * plus two structs laid out like the Win32 process-information and security-attributes records.
 * The file holds no logic and no state.
 */
using System;

namespace Alririo.CareCenter.ACCRecoveryPlg
{
    /// <summary>
    /// Zero is the only success value; each nonzero value names the step that failed, so a check
    /// against CRYPT_SUCCESS alone detects any failure.
    /// </summary>
    public enum CRYPTRESULT
    {
        CRYPT_SUCCESS = 0,
        CRYPT_ENCRYPT_FAIL = 1,
        CRYPT_DECRYPT_FAIL = 2,
        CRYPT_SAVE_FAIL = 3,
        CRYPT_OPEN_FAIL = 4,
        CRYPT_ACQUIRECONTEXT_FAIL = 5,
        CRYPT_CREATEHASH_FAIL = 6,
        CRYPT_HASHDATA_FAIL = 7,
        CRYPT_DERIVEKEY_FAIL = 8,
        CRYPT_STRINGNULL = 9,
    }

    public enum INSTALLPERIOD
    {
        NO = 0,
        WINPE = 1,
        SCD_WINPE = 2,
        AUDITALAUNCH = 3,
        USERALAUNCH = 4,
        BEFOREOOBE = 5,
        FIRSTBOOT = 6,
        LPCD_POSTOOBE = 7,
        /// <summary>
        /// The last three values are not consecutive with the phases 0 to 7 above, so a range check
        /// over those phases leaves them out.
        /// </summary>
        ALL = 99,
        MULTIPLE = 999,
        UNDEFINED = 9999,
    }

    public enum PRELOADSTATUS
    {
        MANAGERX_DONE = 0,
        PRELOADRCDX_PHASE1_DONE = 1,
        PRELOADRCDX_PHASE2_DONE = 2,
        ALAUNCHX_DONE = 3,
        UNDEFINED = 9999,
    }

    internal struct PROCESS_INFORMATION
    {
        public IntPtr hProcess;
        public IntPtr hThread;
        public int dwProcessId;
        public int dwThreadId;
    }

    public struct SECURITY_ATTRIBUTES
    {
        public int nLength;
        public IntPtr lpSecurityDescriptor;
        /// <summary>
        /// An int rather than bool keeps the 4-byte size of a Win32 BOOL.
        /// </summary>
        public int bInheritHandle;
    }

    public enum VALIDATIONMETHOD
    {
        METHOD_NONE = 0,
        METHOD_REGISTRY = 1,
        METHOD_WMI = 2,
        METHOD_DRIVER = 3,
        METHOD_UNDEFINE = 9999,
    }
}
