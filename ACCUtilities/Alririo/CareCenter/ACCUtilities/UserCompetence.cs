/*
 * Provides process-wide guards and environment checks for a Windows program. SingleInstance holds
 * a machine-wide named mutex, and whether it created that mutex tells the caller if another
 * instance already owns the name. It gives the mutex up on Dispose or finalization. UserCompetence
 * answers questions about the current session using raw Win32 token and SID calls, the process
 * list, and values under a CareCenter key in HKEY_LOCAL_MACHINE: whether the token holds an
 * enabled Administrators group, whether Windows setup is unfinished, whether logon or first-run UI
 * processes are running, and several launch and upgrade flags. The self-upgrade check also writes
 * to that key, so each call changes what the next call returns.
 */
using LogDebug;
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace Alririo.CareCenter.ACCUtilities
{
    /// <summary>
    /// Owns one named mutex for its lifetime: create it at startup, read IsSingleInstance, and keep
    /// the object undisposed for as long as the claim should hold, since Dispose releases and
    /// closes the mutex.
    /// </summary>
    public class SingleInstance : IDisposable
    {
        private System.Threading.Mutex singleInstMutex;
        /// <summary>
        /// True only while this object created the mutex and still holds it; ReleaseMutex clears
        /// it, so ownership is given up at most once.
        /// </summary>
        private bool created = false;
        public void Dispose()
        {
            ReleaseMutex();
            // The named mutex stays open until its handle is closed.
            if (singleInstMutex != null)
            {
                singleInstMutex.Close();
            }
            // After this the finalizer does not run, so the release is not attempted a second time
            // from the finalizer thread.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// False when another process already created the same name, and also when the constructor
        /// failed before the mutex was created.
        /// </summary>
        public bool IsSingleInstance
        {
            get { return created; }
        }

        public SingleInstance(string id)
        {
            Log.t("ACCUtilities.SingleInstance::SingleInstance()");
            
            try
            {
                // The Global\ prefix puts the name in the namespace shared by all sessions, and
                // the doubled braces in the format emit literal braces, so id "abc" gives
                // Global\{abc}. Passing true requests initial ownership, and created reports
                // whether this call made the mutex rather than opening an existing one.
                singleInstMutex = new System.Threading.Mutex(true, string.Format("Global\\{{{0}}}", id), out created);
                // Do Allow Everyone to ACCESS the mutex
                System.Security.AccessControl.MutexAccessRule mutexAccessRule = new System.Security.AccessControl.MutexAccessRule(new System.Security.Principal.SecurityIdentifier(System.Security.Principal.WellKnownSidType.WorldSid, null), System.Security.AccessControl.MutexRights.FullControl, System.Security.AccessControl.AccessControlType.Allow);
                System.Security.AccessControl.MutexSecurity mutexSecurity = new System.Security.AccessControl.MutexSecurity();
                mutexSecurity.AddAccessRule(mutexAccessRule);
                // Replaces the mutex security with a single rule granting full control to the
                // World SID, so processes under other accounts or sessions can open the same name.
                singleInstMutex.SetAccessControl(mutexSecurity);
            }catch(Exception e)
            {
                // Failures are only logged. The object is still built, and IsSingleInstance
                // reflects whatever value created held before the exception.
                Log.d("ACCUtilities.SingleInstance::SingleInstance()", e);
            }
            
        }

        ~SingleInstance()
        {
            // Runs only if Dispose was never called, since Dispose suppresses finalization.
            ReleaseMutex();
        }

        private void ReleaseMutex()
        {
            Log.t("ACCUtilities.SingleInstance::ReleaseMutex()");
            try
            {
                // Skips the release when this object did not create the mutex or has already
                // released it.
                if (created)
                {
                    singleInstMutex.ReleaseMutex();
                    created = false;
                }
            }catch(Exception e)
            {
                // Any exception from the release is logged and swallowed, so neither Dispose nor
                // the finalizer throws.
                Log.t("ACCUtilities.SingleInstance::ReleaseMutex()", e);
            }
        }
    }

    /// <summary>
    /// Static helpers that keep no state in the class; the registry-based ones read or write values
    /// that persist between runs.
    /// </summary>
    public class UserCompetence
    {
       
        /// Int SPI_SETSCREENSAVEACTIVE
        public const int SPI_SETSCREENSAVEACTIVE = 17;
        /// <summary>
        /// Identifier-authority values. Only SECURITY_NT_AUTHORITY (5) is used, as the last byte of
        /// the six-byte authority in IsAdmin.
        /// </summary>
        public const int SECURITY_NULL_SID_AUTHORITY = 0;
        public const int SECURITY_WORLD_SID_AUTHORITY = 1;
        public const int SECURITY_LOCAL_SID_AUTHORITY = 2;
        public const int SECURITY_CREATOR_SID_AUTHORITY = 3;
        public const int SECURITY_NT_AUTHORITY = 5;

        /// <summary>
        /// Together with the NT authority, these two relative IDs form the well-known
        /// Administrators SID S-1-5-32-544.
        /// </summary>
        public const int SECURITY_BUILTIN_DOMAIN_RID = 32;

        public const int DOMAIN_ALIAS_RID_ADMINS = 544;

        /// <summary>
        /// Attribute bit on a token group that may only be used to deny access, never to grant it.
        /// </summary>
        public const int SE_GROUP_USE_FOR_DENY_ONLY = 0x10;

        /// <summary>
        /// TOKEN_INFORMATION_CLASS 
        /// </summary>
        public enum TOKEN_INFORMATION_CLASS : int
        {
            /// <summary>
            /// Numbering starts at 1 and each later member follows by one, so TokenGroup, which
            /// IsAdmin requests, is 2.
            /// </summary>
            TokenUser = 1,
            TokenGroup,
            TokenPrivileges,
            TokenOwner,
            TokenPrimaryGroup,
            TokenDefaultDacl,
            TokenSource,
            TokenType,
            TokenImpersonationLevel,
            TokenStatistics,
            TokenRestrictedSids,
            TokenSessionId,
            TokenGroupsAndPrivileges,
            TokenSessionReference,
            TokenSandBoxInert,
            TokenAuditPolicy,
            TokenOrigin
        }

        public struct SID_AND_ATTRIBUTES
        {
            public IntPtr Sid;
            public int Attributes;
        }

        /// <summary>
        /// IsAdmin never marshals this struct whole. It reads the count at the start of the buffer
        /// and uses the offset of Groups as the address of the first entry.
        /// </summary>
        public struct TOKEN_GROUPS
        {
            public uint GroupCount;
            public SID_AND_ATTRIBUTES[] Groups; 
        }

        /// <summary>
        /// The six-byte authority is stored most significant byte first, which is why IsAdmin
        /// writes the authority value into index 5.
        /// </summary>
        public struct SID_IDENTIFIER_AUTHORITY
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
            public byte[] value;
        }

        [DllImport("Advapi32.dll", EntryPoint = "AllocateAndInitializeSid", SetLastError = true)]
        public static extern bool AllocateAndInitializeSid(
            ref SID_IDENTIFIER_AUTHORITY pIdentifierAuthority,
            byte nSubAuthorityCount,
            int dwSubAuthority0,
            int dwSubAuthority1,
            int dwSubAuthority2,
            int dwSubAuthority3,
            int dwSubAuthority4,
            int dwSubAuthority5,
            int dwSubAuthority6,
            int dwSubAuthority7,
            out IntPtr pSid);

        [DllImport("Advapi32.dll", EntryPoint = "IsValidSid", SetLastError = true)]
        public static extern bool IsValidSid(IntPtr pSid);

        [DllImport("Advapi32.dll", EntryPoint = "EqualSid", SetLastError = true)]
        public static extern bool EqualSid(IntPtr pSid1, IntPtr pSid2);

        [DllImport("Advapi32.dll", EntryPoint = "FreeSid", SetLastError = true)]
        public static extern IntPtr FreeSid(IntPtr pSid);

        [DllImport("advapi32.dll", EntryPoint = "GetTokenInformation", SetLastError = true)]
        public static extern bool GetTokenInformation(IntPtr TokenHandle, TOKEN_INFORMATION_CLASS TokenInformationClass,
            IntPtr TokenInformation, uint TokenInformationLength, out uint ReturnLength);




        /// <summary>
        /// Is administrator
        /// </summary>
        public static bool IsAdmin
        {
            get
            {
                AppDomain.CurrentDomain.SetPrincipalPolicy(PrincipalPolicy.WindowsPrincipal);
                using (WindowsIdentity current = WindowsIdentity.GetCurrent())
                {
                    WindowsPrincipal windowsPrincipal = new WindowsPrincipal(current);
                    uint ReturnLength = 0;
                    // Called with a null buffer and zero length only to receive the needed byte
                    // count in ReturnLength; its failure result is expected and ignored.
                    GetTokenInformation(current.Token, TOKEN_INFORMATION_CLASS.TokenGroup, IntPtr.Zero, ReturnLength, out ReturnLength);
                    IntPtr hTokenGroup = Marshal.AllocHGlobal((int)ReturnLength);
                    SID_IDENTIFIER_AUTHORITY sia;
                    sia = new SID_IDENTIFIER_AUTHORITY();
                    sia.value = new byte[6];
                    sia.value[5] = (byte)SECURITY_NT_AUTHORITY;
                    IntPtr AdminSid = IntPtr.Zero;
                    // Builds S-1-5-32-544 from two sub-authorities. The system allocates this SID,
                    // so it must be released with FreeSid on every exit path.
                    AllocateAndInitializeSid(ref sia, (byte)2, SECURITY_BUILTIN_DOMAIN_RID, DOMAIN_ALIAS_RID_ADMINS, 0, 0, 0, 0, 0, 0, out AdminSid);
                    if (IsValidSid(AdminSid))
                    {
                        // The first GetTokenInformation call passes a zero-length buffer only to
                        // learn the required size in ReturnLength; this second call fills the
                        // buffer allocated from that size.
                        if (GetTokenInformation(current.Token, TOKEN_INFORMATION_CLASS.TokenGroup, hTokenGroup, ReturnLength, out ReturnLength))
                        {
                            // The native TOKEN_GROUPS layout starts with the group count, followed
                            // by the array of SID and attribute pairs.
                            uint Count = (uint)Marshal.ReadInt32(hTokenGroup);
                            IntPtr p = (IntPtr)(hTokenGroup.ToInt64() + (long)Marshal.OffsetOf(typeof(TOKEN_GROUPS), "Groups"));
                            for (uint i = 0; i < Count; i++)
                            {
                                SID_AND_ATTRIBUTES sANDa = (SID_AND_ATTRIBUTES)Marshal.PtrToStructure(p, typeof(SID_AND_ATTRIBUTES));
                                // Under UAC a token that is not elevated holds the Administrators
                                // group for deny only, which grants no admin rights.
                                if (IsValidSid(sANDa.Sid) && (sANDa.Attributes & SE_GROUP_USE_FOR_DENY_ONLY) == 0)
                                {
                                    if (EqualSid(sANDa.Sid, AdminSid))
                                    {
                                        FreeSid(AdminSid);
                                        Marshal.FreeHGlobal(hTokenGroup);
                                        return true;
                                    }
                                }

                                // Steps to the next array entry by the marshalled size of one
                                // pair: 8 bytes in a 32-bit process, or 16 in a 64-bit one because
                                // of padding after the int.
                                p = (IntPtr)(p.ToInt64() + Marshal.SizeOf(typeof(SID_AND_ATTRIBUTES)));
                            }
                        }
                    }

                    // Reached when no enabled Administrators entry was found or a call failed.
                    // Frees the SID only if one was allocated, then frees the token buffer.
                    if (AdminSid != IntPtr.Zero)
                    {
                        FreeSid(AdminSid);
                    }
                    Marshal.FreeHGlobal(hTokenGroup);
                }

                // False covers both a token without admin rights and any failure to read the token
                // groups.
                return false;
               
            }
        }


        /// <summary>
        /// Treats any ImageState other than IMAGE_STATE_COMPLETE, including a missing value, as
        /// audit mode. A missing key leaves the RegistryKey null, so the access throws and the
        /// catch returns false.
        /// </summary>
        public static bool IsAuditMode()
        {
            try
            {
                bool isAudit = false;
                using (RegistryKey oRegistryPlatform = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Setup\State", false))
                {
                    if (((string)oRegistryPlatform.GetValue(@"ImageState")) == "IMAGE_STATE_COMPLETE")
                    {
                        isAudit = false;
                    }
                    else
                    {
                        isAudit = true;
                    }
                }
                return isAudit;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Logs when any of LogonUI, FirstLogonAnim or WWAHost is running, then queries the process
        /// list again for the returned value, so the log and the result come from separate
        /// snapshots.
        /// </summary>
        public static bool CheckOOBEUIProcessExist()
        {
            if (Process.GetProcessesByName("LogonUI").Length != 0 ||
                    Process.GetProcessesByName("FirstLogonAnim").Length != 0 ||
                    Process.GetProcessesByName("WWAHost").Length != 0)
            {
                Log.i("Find OOBE proccess");
            }
            return Process.GetProcessesByName("LogonUI").Length != 0 ||
                    Process.GetProcessesByName("FirstLogonAnim").Length != 0 ||
                    Process.GetProcessesByName("WWAHost").Length != 0;
        }

        public static bool IsLauncedACCSTD()
        {
            // Registry.GetValue returns null when the key or value is missing; ToString lets both
            // a string "1" and a DWORD 1 match.
            object oValue = Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\OEM\CareCenter", "ACCSTD_Launched", null);
            if (oValue != null && oValue.ToString().Equals("1"))
            {
                return true;
            }

            return false;
        }

        public static bool IsFirstTimeLaunchSWA()
        {
            // Only the presence of the value matters: any stored data, even 0, means this is not
            // the first launch, and nothing here writes the value.
            object oValue = Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\OEM\CareCenter", "FirstLaunchSWA", null);

            if (oValue == null)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Counts postponements in a DWORD. A missing value is written as 0 and returns false. A
        /// stored 0 becomes 1, and 1 becomes 2, each written back with false. At 2 the increment
        /// gives 3, nothing is written, and true is returned; every later call sees 2 again and
        /// also returns true.
        /// </summary>
        public static bool IsNeedToDoSelfUpgrade()
        {
            object iValue = Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\OEM\CareCenter", "postpone_selfupgrade_time", null);
            if (iValue == null)
            {
                Microsoft.Win32.Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\OEM\CareCenter", "postpone_selfupgrade_time", 0, RegistryValueKind.DWord);
                return false;
            }
            else
            {
                // The cast expects a boxed int, as a DWORD is returned; data of another type
                // throws InvalidCastException out of this method.
                int iPostPoneTime = (int)(iValue);
                iPostPoneTime++;
                if (iPostPoneTime < 3)
                {
                    Microsoft.Win32.Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\OEM\CareCenter", "postpone_selfupgrade_time", iPostPoneTime, RegistryValueKind.DWord);
                    return false;
                }
            }

            return true;
        }


    }
}
