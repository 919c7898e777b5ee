using System;
using System.Security.Principal;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;


namespace Alririo.CareCenter.ACCRecoveryPlg
{
    /// <summary>
    /// Lists the users with interactive Winlogon logon sessions, read through the LSA logon-session
    /// API.
    /// </summary>
    public class DetectUserList
    {
        #region UserListCheck
        [DllImport("secur32.dll", SetLastError = false)]
        private static extern uint LsaFreeReturnBuffer(IntPtr buffer);

        [DllImport("Secur32.dll", SetLastError = false)]
        private static extern uint LsaEnumerateLogonSessions
            (out UInt64 LogonSessionCount, out IntPtr LogonSessionList);

        [DllImport("Secur32.dll", SetLastError = false)]
        private static extern uint LsaGetLogonSessionData(IntPtr luid,
            out IntPtr ppLogonSessionData);
        #endregion

        #region Global Variables
        /// <summary>
        /// Bit tested in UserFlags; a session counts only when this bit is set.
        /// </summary>
        public static uint WINLOGON = 0x00008000; //Winlogon logon
        /// <summary>
        /// Static; ListAllUser clears it and fills it with the users signed in at that call.
        /// </summary>
        public static List<string> Userlist = new List<string>();
        #endregion

        #region STRUCT & ENUM Declaration
        /// <summary>
        /// Both parts overlay the same 8 bytes: QuadPart = HighPart * 2^32 + LowPart.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Size = 8)]
        private struct LARGE_INTEGER
        {
            [FieldOffset(0)]
            public Int64 QuadPart;

            [FieldOffset(0)]
            public UInt32 LowPart;

            [FieldOffset(4)]
            public Int32 HighPart;
        }

        /// <summary>
        /// Values count up from Interactive = 2, so Network = 3 and CachedUnlock = 13; the order
        /// must match the native enum.
        /// </summary>
        private enum SECURITY_LOGON_TYPE : uint
        {
            Interactive = 2,              //Interactively logged on (locally or remotely)
            Network,	                    //Accessing System via network
            Batch,                        //Started via a batch queue
            Service,                      //Service started by service controller
            Proxy,                        //Proxy logon
            Unlock,	                    //Unlock workstation
            NetworkCleartext,	            //Network logon with cleartext credentials
            NewCredentials,               //Clone caller, new default credentials
            RemoteInteractive,            //Remote, yet interactive. Terminal server
            CachedInteractive,            //Try cached credentials
            CachedRemoteInteractive,      //Same as RemoteInteractive, except used internally for auditing purposes 
            CachedUnlock                  //Cached Unlock workstation 
        };

        #region _LSA_LAST_INTER_LOGON_INFO
        private struct LSA_LAST_INTER_LOGON_INFO
        {
            public LARGE_INTEGER LastSuccessfulLogon;
            public LARGE_INTEGER LastFailedLogon;
            public UInt32 FailedAttemptCountSinceLastSuccessfulLogon;
        }
        #endregion

        #region _LSA_UNICODE_STRING
        private struct LSA_UNICODE_STRING
        {
            public UInt16 Length;
            public UInt16 MaximumLength;
            public IntPtr buffer;
        }
        #endregion

        #region _LUID
        private struct LUID
        {
            public UInt32 LowPart;
            public UInt32 HighPart;
        }
        #endregion

        #region _SECURITY_LOGON_SESSION_DATA
        /// <summary>
        /// Fields are marshalled in declaration order, so their order and types must follow the
        /// native structure exactly.
        /// </summary>
        private struct SECURITY_LOGON_SESSION_DATA
        {
            public UInt32 Size;
            public LUID LoginID;
            public LSA_UNICODE_STRING Username;
            public LSA_UNICODE_STRING LoginDomain;
            public LSA_UNICODE_STRING AuthenticationPackage;
            public UInt32 LogonType;
            public UInt32 Session;
            public IntPtr Sid;
            public UInt64 LoginTime;
            public LSA_UNICODE_STRING LogonServer;
            public LSA_UNICODE_STRING DnsDomainName;
            public LSA_UNICODE_STRING Upn;
            public UInt32 UserFlags;
            public LSA_LAST_INTER_LOGON_INFO LastLogonInfo;
            public LSA_UNICODE_STRING LogonScript;
            public LSA_UNICODE_STRING ProfilePath;
            public LSA_UNICODE_STRING HomeDirectory;
            public LSA_UNICODE_STRING HomeDirectoryDrive;
            public LARGE_INTEGER LogoffTime;
            public LARGE_INTEGER KickOffTime;
            public LARGE_INTEGER PasswordLastSet;
            public LARGE_INTEGER PasswordCanChange;
            public LARGE_INTEGER PasswordMustChange;
        } 
        #endregion

        #endregion

        #region ListAllUser
        public List<string> ListAllUser()
        {
            // LoginTime counts 100-nanosecond ticks from this date, so a value of 864000000000
            // maps to 1601-01-02.
            DateTime start = new DateTime(1601, 1, 1, 0, 0, 0, 0);
            // Each call lists the users signed in now.
            Userlist.Clear();
            UInt64 count;                                     // Number of logon sessions
            IntPtr luid = IntPtr.Zero;                          // pointer to an array of LUIDs

            // The return status is not checked; on failure the count is what the call left it as.
            LsaEnumerateLogonSessions(out count, out luid);
            IntPtr iter = luid;

            for (UInt64 i = 0; i < count; i++)
            {
                IntPtr sessionData;
                LsaGetLogonSessionData(iter, out sessionData);
                // Copies the native block into a managed struct, so the buffer can be freed after
                // this iteration. A session whose data can't be read leaves no block and is
                // skipped as one without a SID.
                SECURITY_LOGON_SESSION_DATA data = new SECURITY_LOGON_SESSION_DATA();
                if (sessionData != IntPtr.Zero)
                {
                    data = (SECURITY_LOGON_SESSION_DATA)Marshal.PtrToStructure(sessionData, typeof(SECURITY_LOGON_SESSION_DATA));
                }
                // Sessions without a SID are skipped, but their buffers are still freed below.
                if (data.Sid != IntPtr.Zero)
                {
                    SecurityIdentifier sid = new SecurityIdentifier(data.Sid);

                    string Username = Marshal.PtrToStringUni(data.Username.buffer).Trim();

                    string _domain = Marshal.PtrToStringUni(data.LoginDomain.buffer).Trim();
                    string _authpkg = Marshal.PtrToStringUni(data.AuthenticationPackage.buffer).Trim();
                    String _session = data.Session.ToString();
                    uint _flag = data.UserFlags & WINLOGON;
                    uint _type = data.LogonType;
                    DateTime _time = start.AddTicks((long)data.LoginTime);
                    // Only interactive sessions that also carry the Winlogon flag are kept.
                    if (_type == (uint)SECURITY_LOGON_TYPE.Interactive && ((_flag & WINLOGON) == WINLOGON))
                    {
                        Userlist.Add(Username);
                    }
                }
                // Steps 8 bytes to the next LUID in the array returned by
                // LsaEnumerateLogonSessions.
                iter = (IntPtr)((long)iter + Marshal.SizeOf(typeof(LUID)));                     // move to next identifier
                // Each session's data buffer is freed after its fields have been copied.
                LsaFreeReturnBuffer(sessionData);
            }
            // The LUID array is freed only after every entry has been read.
            LsaFreeReturnBuffer(luid);

            // One user can own several sessions, so duplicate names are removed.
            Userlist = Userlist.Distinct().ToList();
            return Userlist;
        }
        #endregion
    }
}
