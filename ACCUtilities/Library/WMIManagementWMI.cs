/*
 * Wraps the firmware's WMI interface under root\wmi for hotkey device states, BIOS options, USB
 * power-off charging, storage and boot-device identity, battery health control and the SMBIOS
 * type-172 feature table. Most requests pack a command byte and its arguments into one integer and
 * pass it as uiInput to a GetFunction or SetFunction method on the first instance of a WMI class
 * that GetInstance finds. The reply, uiOutput, is then split into fixed bit fields, and its lowest
 * field is the firmware's error code. GetInstance opens a fresh connection for each request, so
 * these requests carry no connection state between them. SMBIOS172 keeps whatever GetSMBIOSRawData
 * last parsed, and IsSupportGetHardDriveInfo reads its revision through WMIGetFunction_BIOSVersion
 * to pick between the BIOSSetting storage method and the generic one.
 */
using System;
using System.Linq;
using System.Text;
using System.Management;
using System.Globalization;
using LogDebug;
using Microsoft.Win32;
using System.Runtime.InteropServices;
using System.Windows.Automation;
using System.Windows.Input;
using Alririo.CareCenter;
using Alririo.CareCenter.ACCUtilities;

namespace Library
{
    /// <summary>
    /// Failures are mostly reported through bool results and ref error codes rather than
    /// exceptions. The constructor and the two collection getters are the exceptions: they have no
    /// try block, so WMI errors from them reach the caller.
    /// </summary>
    public class WMIManagementWMI
    {
        /// <summary>
        /// Scope connected once by the constructor. Only the two prepared searchers and the raw
        /// SMBIOS query use it; every other request builds its own scope in GetInstance.
        /// </summary>
        ManagementScope _Scope;
        ManagementObjectSearcher queryPowerManagement;
        ManagementObjectSearcher queryWake;


        /// <summary>
        /// Filled in by GetSMBIOSRawData when it meets a type-172 structure. Until that happens it
        /// holds its initial values, and later calls overwrite only the fields that the current
        /// table sets.
        /// </summary>
        public _SMBIOS172 SMBIOS172 = new _SMBIOS172();
        [DllImport("user32.dll")]
        static extern private uint OemKeyScan(ushort wOemChar);

        /// <summary>
        /// Connect runs immediately, so constructing this class throws if the root\wmi namespace
        /// cannot be reached. No object is returned in that case.
        /// </summary>
        public WMIManagementWMI()
        {
            //set connection Options (use Local User)
            ConnectionOptions options = new ConnectionOptions();
            // Impersonation and enabled privileges are set on the options before the scope is
            // built from them, so the connection opened below uses them.
            options.Impersonation = ImpersonationLevel.Impersonate;
            options.EnablePrivileges = true;

            //connection WMI 
            _Scope = new ManagementScope("\\root\\wmi", options);
            _Scope.Connect();
            // The searchers are only prepared here; each query runs again every time
            // GetPowerManagementCollection or GetWakeManagementCollection calls Get.
            queryPowerManagement = new ManagementObjectSearcher(_Scope, new WqlObjectQuery("SELECT * FROM MSPower_DeviceEnable"));
            queryWake = new ManagementObjectSearcher(_Scope, new WqlObjectQuery("SELECT * FROM MSPower_DeviceWakeEnable"));
        }

        /// <summary>
        /// SetDeviceState
        /// </summary>
        /// <param name="hotkeyNumber">1 : Power management.
        ///
        ///                            2 : Keyboard Action Toggle.
        ///
        ///                            3 : Touch pad.</param>
        /// <param name="state"></param>
        /// <param name="value">If the state is Touch pad, the bit27 is for detached.</param>
        /// <param name="errorcode"></param>
        /// <returns></returns>
        public bool SetDeviceState(int hotkeyNumber, int bitMap, bool state, long value, ref long errorcode)
        {

            // Packs the request as command byte 2, the hotkey number in bits 8–15, the bitmap in
            // bits 16–31 only when state is true, and value from bit 32. Example: hotkey 3, bitmap
            // 0x1, state true, value 0 gives 2 | 0x300 | 0x10000 = 0x10302. With state false the
            // bitmap field is zero, so clearing is expressed by sending no bits.
            long inputtemp = 0;
            long outputtemp = 0;
            //WMI Set function ("TFN_Key_number", "Hardware_Setting" + "state", "Package_Number")
            inputtemp = ((long)2 | hotkeyNumber << 8 | (state ? bitMap << 16 : 0) | value << 32);
            if (WMISetFunction(inputtemp, ref outputtemp) == false)
            {
                // 0xFFFFFF marks a failed WMI call, as distinct from a code returned by the
                // firmware. Every firmware code fits in the low 24 bits checked below.
                errorcode = 0xFFFFFF;
                return false;
            }
            // Any nonzero value in the low 24 bits of the reply is treated as a firmware error and
            // returned as it stands. Higher bits are ignored on a set.
            if ((outputtemp & 0xFFFFFF) > 0)
            {
                errorcode = outputtemp & 0xFFFFFF;
                return false;
            }
            return true;
        }

        /// <summary>
        /// GetDeviceState
        /// </summary>
        /// <param name="hotkeyNumber">1 : Power management.
        ///                            
        ///                            2 : Keyboard Action Toggle.
        ///                            
        ///                            3 : Touch pad.
        ///</param>
        /// <param name="value">If the state is Touch pad, the bit27 is for detached.</param>
        /// <returns></returns>
        public bool GetDeviceState(int hotkeyNumber, int bitMap, ref bool state, ref int value, ref long errorcode)
        {

            // Read request: command byte 1, the hotkey number in bits 8–15 and the bitmap to test
            // in bits 16–31. The result is cast to int because the get helpers take an int input.
            int inputtemp = 0;

            //WMI Set function ("TFN_Key_number", "Hardware_Setting" + "state", "Package_Number")
            inputtemp = (int)((long)1 | hotkeyNumber << 8 | bitMap << 16);
            long outputtemp = 0;
            //function call
            if (WMIGetFunction(inputtemp, ref outputtemp) == false)
            {
                // 0xFFFF marks a failed WMI call. On any failure path, state and value are left as
                // the caller passed them.
                errorcode = 0xFFFF;
                return false;
            }
            // Reply layout: error code in bits 0–15, state bits in 16–31 and value in 32–47.
            // Example: output 0x0000000500080000 with bitmap 0x8 gives error 0, state true because
            // (0x8 & 0x8) > 0, and value 5.
            if ((outputtemp & 0xFFFF) > 0)
            {
                errorcode = outputtemp & 0xFFFF;
                return false;
            }
            //state
            state = ((((outputtemp >> 16) & 0xFFFF) & bitMap) > 0);
            //value
            value = (int)((outputtemp >> 32) & 0xFFFF);
            return true;
        }


        /// <summary>
        /// SetBIOSOption
        /// </summary>
        /// <param name="option">0x0 : SetBIOSDefault.
        ///
        ///                     0x1 : AutochangeOnge.
        ///
        ///                     0x2 : NotebookLockDockStatus.
        ///
        ///                     0x3 : eRecovInBIOS
        ///
        ///                     0x04 : ecoDATP
        ///
        ///                     0x05 : SB_Use
        ///
        ///                     0x07 : NoAC_Flag
        ///
        ///                     0x08 : ConfirmECRDefault
        ///
        ///                     0x09 : ECRToFWU
        ///
        ///                     0x0A : ACFModeEnable
        ///
        ///                     0x0F : eRecovInBIOS0
        ///
        ///                     0x14 : eRecovInBIOS1
        ///
        ///                     0x19 : eRecovInBIOS2
        ///
        ///                     0x1E : eRecovInBIOS3
        ///
        ///                     0x23 : eRecovInBIOS4
        ///
        ///                     0x28 : eRecovInBIOS5
        ///
        ///                     0x2D : eRecovInBIOS6
        ///
        ///                     0x32 : eRecovInBIOS7
        /// </param>
        /// <param name="state"></param>
        /// <param name="errorcode"></param>
        /// <returns></returns>
        public bool SetBIOSOption(BIOSOption option, int state, ref long errorcode)
        {
            // Packs command byte 3, the option code in bits 8–23 and state from bit 24. Example:
            // option 0x02 with state 1 gives 3 | 0x200 | 0x1000000 = 0x1000203.
            long inputtemp = 0;
            long outputtemp = 0;
            //WMI Set function ("SMBIOS01", "state", "Package_Number")
            inputtemp = ((long)3 | (int)option << 8 | state << 24);
            if (WMISetFunction(inputtemp, ref outputtemp) == false)
            {
                errorcode = 0xFFFFFF;
                // Same failure convention as SetDeviceState: 0xFFFFFF for a failed call, otherwise
                // the low 24 bits of the reply when they are nonzero.
                return false;
            }
            if ((outputtemp & 0xFFFFFF) > 0)
            {
                errorcode = outputtemp & 0xFFFFFF;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Alririo Generic Method
        /// GetBIOSOption
        /// </summary>
        /// <param name="option">0x06 : eRecovInBIOS_Ready2Boot</param>
        /// <param name="state">Please refer to Option</param>
        /// <param name="errorcode"></param>
        /// <returns></returns>
        public bool GetBIOSOption_AlririoGenericMethod(BIOSOption_AlririoGenericMethod option, ref int state, ref long errorcode)
        {
            // Command byte 1 with the option in bits 8 and up, sent to the generic-method class
            // instead of APGeAction. The input is logged in hex before the call.
            int inputtemp = 0;
            inputtemp = (int)((long)1 | (int)option << 8);
            long outputtemp = 0;
            Log.i("[GetBIOSOption_AlririoGenericMethod] input=0x" + inputtemp.ToString("X"));
            if (WMIGetFunction_AlririoGenericMethod(inputtemp, ref outputtemp) == false)
            {
                // Only the low byte of the reply carries the error here, so 0xFF marks a failed
                // call. In that case state is left unchanged.
                errorcode = 0xFF;
                return false;
            }
            if ((outputtemp & 0xFF) > 0)
            {
                errorcode = outputtemp & 0xFF;
                return false;
            }
            // State is bits 8–23 of the reply. Example: output 0x0200 gives error 0 and state 2.
            // errorcode is reset to 0 so the caller does not see a value left from earlier.
            state = (int)((outputtemp >> 8) & 0xFFFF);
            errorcode = 0;
            return true;
        }

        /// <summary>
        /// Same request as the overload above, but it also returns bits 24–39 as status. Example:
        /// output 0x01000200 gives state 2 and status 1. Status is set to 0 on both failure paths.
        /// </summary>
        public bool GetBIOSOption_AlririoGenericMethod(BIOSOption_AlririoGenericMethod option, ref int state, ref long errorcode, ref long status)
        {
            int inputtemp = 0;
            inputtemp = (int)((long)1 | (int)option << 8);
            long outputtemp = 0;
            Log.i("[GetBIOSOption_AlririoGenericMethod] input=0x" + inputtemp.ToString("X"));
            if (WMIGetFunction_AlririoGenericMethod(inputtemp, ref outputtemp) == false)
            {
                errorcode = 0xFF;
                status = 0;
                return false;
            }
            if ((outputtemp & 0xFF) > 0)
            {
                errorcode = outputtemp & 0xFF;
                status = 0;
                return false;
            }
            state = (int)((outputtemp >> 8) & 0xFFFF);
            errorcode = 0;
            // Status is computed as an int and then widened into the long ref parameter, so only
            // 16 bits of it can be nonzero.
            status = (int)((outputtemp >> 24) & 0xFFFF);
            return true;
        }

        /// <summary>
        /// GetBIOSOption
        /// </summary>
        /// <param name="option">0x00 : DefaultSetting.
        ///
        ///                      0x01 : AutochangeOnge.
        ///
        ///                      0x02 : NotebookLockDockStatus.
        ///
        ///                      0x03 : eRecovInBIOS
        ///
        ///                      0x04 : DeepOffECO
        ///
        ///                      0x05 : RecoveryKey
        ///
        ///                      0x06 : eRecovInBIOS_Ready2Boot
        ///
        ///                      0x07 : "ForceNoAC"
        /// </param>
        /// <param name="state"></param>
        /// <returns></returns>
        public bool GetBIOSOption(BIOSOption option, ref int state, ref long errorcode)
        {
            // Same bit layout as the generic-method variant, but with command byte 2 and sent
            // through GetFunction on APGeAction.
            int inputtemp = 0;
            inputtemp = (int)((long)2 | (int)option << 8);
            long outputtemp = 0;
            Log.i("[GetBIOSOption] input=0x" + inputtemp.ToString("X"));
            if (WMIGetFunction(inputtemp, ref outputtemp) == false)
            {
                errorcode = 0xFF;
                return false;
            }
            if ((outputtemp & 0xFF) > 0)
            {
                errorcode = outputtemp & 0xFF;
                return false;
            }
            // Reply layout: error in bits 0–7 and state in bits 8–23. errorcode is set to 0 on
            // success.
            state = (int)((outputtemp >> 8) & 0xFFFF);
            errorcode = 0;
            return true;
        }

        /// <summary>
        /// Adds status from bits 24–39 of the same reply. Status is forced to 0 on either failure
        /// path.
        /// </summary>
        public bool GetBIOSOption(BIOSOption option, ref int state, ref long errorcode, ref long status)
        {
            int inputtemp = 0;
            inputtemp = (int)((long)2 | (int)option << 8);
            long outputtemp = 0;
            Log.i("[GetBIOSOption] input=0x" + inputtemp.ToString("X"));
            if (WMIGetFunction(inputtemp, ref outputtemp) == false)
            {
                errorcode = 0xFF;
                status = 0;
                return false;
            }
            if ((outputtemp & 0xFF) > 0)
            {
                errorcode = outputtemp & 0xFF;
                status = 0;
                return false;
            }
            state = (int)((outputtemp >> 8) & 0xFFFF);
            errorcode = 0;
            status = (int)((outputtemp >> 24) & 0xFFFF);
            return true;
        }

        /// <summary>
        /// Get Storage Device's ModelName / SN / Size
        /// </summary>
        /// <param name="port">0x20101 : M2 port
        /// 0x00201 : HDD or SDD port
        /// </param>
        /// <param name="_errorcode"></param>
        /// <returns></returns>
        public bool GetHardDriveInfo(int port, ref long _errorcode, ref string modelName, ref string SN, ref int size)
        {
            // The port value is sent as the StorageID unchanged; no command byte is packed here.
            // The out strings stay as passed in unless both conversions below succeed.
            int inputtemp = 0;
            inputtemp = port;
            Log.i("[GetHardDriveInfo] input=0x" + inputtemp.ToString("X"));
            ushort[] _model = null;
            ushort[] _SN = null;
            int _model_len = 0;
            int _SN_len = 0;
            try
            {
                // A false result means the WMI call itself threw. _errorcode keeps whatever the
                // firmware's ReturnCode was, if the call got that far.
                if (WMIGetFunction_BIOS(inputtemp, ref _errorcode, ref _model, ref _SN, ref size, ref _model_len, ref _SN_len) == false)
                {
                    Log.i("[GetHardDriveInfo] WMIGetFunction_BIOS() return false");
                    return false;
                }

                // Return code 6, together with zero size and zero string lengths, is taken as
                // nothing to report. Any other return code still goes on to the string conversion,
                // and the method returns true; the caller reads _errorcode.
                if (size == 0 && _model_len == 0 && _SN_len == 0 && _errorcode == 6)
                {
                    // modelName and SN have not been assigned at this point, so this line logs the
                    // values the caller passed in.
                    Log.i("[GetHardDriveInfo] modelName = " + modelName + ", SN = " + SN + ", size = " + size + ", model_len = " + _model_len + ", SN_len = " + _SN_len);
                    return false;
                }
                // The lengths are byte counts from the firmware, and UnicodeToString turns them
                // into character counts. A null array or a length longer than the array throws,
                // and the catch below turns that into false.
                modelName = UnicodeToString(_model, _model_len);
                SN = UnicodeToString(_SN, _SN_len);
                Log.i("[GetHardDriveInfo] modelName = " + modelName + ", SN = " + SN + ", size = " + size);

            }
            catch (Exception e)
            {
                Log.i("[GetHardDriveInfo] exception:" + e.ToString());
                return false;
            }
            return true;
        }

        /// <summary>
        /// Get Storage Device's ModelName / SN / Size
        /// </summary>
        /// <param name="port">0x20101 : M2 port
        /// 0x00201 : HDD or SDD port
        /// </param>
        /// <param name="_errorcode"></param>
        /// <returns></returns>
        public bool GetStorageInformation(int port, ref long _errorcode, ref string modelName, ref string SN, ref int size)
        {
            // Identical flow to GetHardDriveInfo. The only difference is that it reads through
            // GetStorageInformation on the generic-method class, which receives the port as both
            // StorageID and Reserved.
            int inputtemp = 0;
            inputtemp = port;
            Log.i("[GetStorageInformation] input=0x" + inputtemp.ToString("X"));
            ushort[] _model = null;
            ushort[] _SN = null;
            int _model_len = 0;
            int _SN_len = 0;
            try
            {
                if (WMIGetFunction_BIOS_AlririoGenericMethod(inputtemp, ref _errorcode, ref _model, ref _SN, ref size, ref _model_len, ref _SN_len) == false)
                {
                    Log.i("[GetStorageInformation] WMIGetFunction_BIOS_AlririoGenericMethod() return false");
                    return false;
                }

                // The same code-6 empty-result rule as GetHardDriveInfo applies. Other return
                // codes still produce strings and a true result.
                if (size == 0 && _model_len == 0 && _SN_len == 0 && _errorcode == 6)
                {
                    Log.i("[GetStorageInformation] modelName = " + modelName + ", SN = " + SN + ", size = " + size + ", model_len = " + _model_len + ", SN_len = " + _SN_len);
                    return false;
                }
                modelName = UnicodeToString(_model, _model_len);
                SN = UnicodeToString(_SN, _SN_len);
                Log.i("[GetStorageInformation] modelName = " + modelName + ", SN = " + SN + ", size = " + size);

            }
            catch (Exception e)
            {
                Log.i("[GetStorageInformation] exception:" + e.ToString());
                return false;
            }
            return true;
        }

        /// <summary>
        /// Probes storage ID 1 to see whether the firmware answers a storage query. It returns true
        /// whenever the call completes, whatever ReturnCode the firmware gives, which is only
        /// logged.
        /// </summary>
        public bool IsSupportGetHardDriveInfo()
        {
            int inputtemp = 0;
            inputtemp = 1;

            // Starts at -1 so that, if the WMI call throws before ReturnCode is read, the failure
            // log shows -1 rather than a real code.
            long outputtemp = -1;

            ushort[] _model = null;
            ushort[] _SN = null;
            int size = 0;
            int _model_len = 0;
            int _SN_len = 0;
            try
            {
                // The revision comes from a fresh SMBIOS read. If that read fails, version stays 0
                // and the older BIOSSetting method is used.
                double version = 0;
                if (version == 0)
                {
                    //調用WMIGetFunction_BIOSVersion function 
                    //取得BIOS version
                    WMIGetFunction_BIOSVersion(ref version);
                }

                bool ret;
                // Notebooks and tablets at SMBIOS 172 revision 2.85 or later go through the
                // generic method. Every other machine type, or a lower revision, goes through
                // BIOSSetting. Example: a notebook at 2.09 uses BIOSSetting.
                if ((HardwareDeviceManager.GetMachineType().ToString() == "Notebook" && version >= 2.85) || (HardwareDeviceManager.GetMachineType().ToString() == "Tablet" && version >= 2.85))
                {
                    ret = WMIGetFunction_BIOS_AlririoGenericMethod(inputtemp, ref outputtemp, ref _model, ref _SN, ref size, ref _model_len, ref _SN_len);
                }
                else
                {
                    ret = WMIGetFunction_BIOS(inputtemp, ref outputtemp, ref _model, ref _SN, ref size, ref _model_len, ref _SN_len);
                }

                if (ret == false)
                {
                    Log.i("[IsSupportGetHardDriveInfo] WMIGetFunction_BIOS() return code : " + outputtemp);
                    Log.i("[IsSupportGetHardDriveInfo] WMIGetFunction_BIOS() return : false");
                    return false;
                }
                // The success log line names the method by machine type alone, without looking at
                // the revision.
                if (HardwareDeviceManager.GetMachineType().ToString() == "Notebook" || HardwareDeviceManager.GetMachineType().ToString() == "Tablet")
                {
                    Log.i("[IsSupportGetHardDriveInfo] WMIGetFunction_BIOS_AlririoGenericMethod() return : true");
                }
                else
                {
                    Log.i("[IsSupportGetHardDriveInfo] WMIGetFunction_BIOS() return : true");
                }

            }
            catch (Exception e)
            {
                Log.i("[IsSupportGetHardDriveInfo] exception:" + e.ToString());
                return false;
            }
            return true;
        }

        #region Unicode to String

        /// <summary>
        /// Turns UTF-16 code units into a string. len is a byte count, so len / 2 units are read.
        /// Example: len 6 reads three units; len 7 also reads three, dropping the odd byte; len 0
        /// or 1 gives an empty string.
        /// </summary>
        private string UnicodeToString(ushort[] srcText, int len)
        {
            string target = "";
            for (int i = 0; i <= (len / 2) - 1; i++)
            {
                // Each unit is split into its bytes by BitConverter, in the machine's byte order,
                // and decoded as UTF-16LE. On little-endian Windows this gives back the original
                // character.
                byte[] _byte = BitConverter.GetBytes(srcText[i]);
                target += System.Text.Encoding.Unicode.GetString(_byte);
            }
            return target;
        }

        #endregion

        #region Get SMBIOS RAW Data
        /// <summary>
        /// Walks the raw SMBIOS table from WMI and parses any type-172 structure it meets into
        /// SMBIOS172. Every error is swallowed by the empty catch, so a failed read leaves
        /// SMBIOS172 as it was.
        /// </summary>
        public void GetSMBIOSRawData()
        {
            try
            {
                // Runs on the constructor's shared scope. The size and the data are fetched by two
                // separate Get calls on this one searcher.
                WqlObjectQuery query = new WqlObjectQuery("select * from MSSMBios_RawSMBiosTables");
                ManagementObjectSearcher rmObjectQuery = new ManagementObjectSearcher(_Scope, query);

                if (rmObjectQuery == null)
                {
                    return;
                }

                int RawSMBiosDataSize = 0;

                //get raw data size
                ManagementObjectCollection rmSizeObjects = rmObjectQuery.Get();
                // Only the first non-null instance is used. If the query returns nothing, the size
                // stays 0 and no parsing happens.
                foreach (ManagementObject rm_object in rmSizeObjects)
                {
                    if (rm_object != null)
                    {
                        RawSMBiosDataSize = Convert.ToInt32(rm_object.Properties["Size"].Value);
                        break;
                    }
                }
                rmSizeObjects.Dispose();

                if (RawSMBiosDataSize > 0)
                {
                    // This array is replaced by the SMBiosData value below; it only matters if no
                    // instance is found. A null SMBiosData makes the indexing below throw, and
                    // that exception is swallowed.
                    byte[] RawSMBiosData = new byte[RawSMBiosDataSize];

                    //get raw data
                    ManagementObjectCollection rmDataObjects = rmObjectQuery.Get();
                    foreach (ManagementObject rm_object in rmDataObjects)
                    {
                        if (rm_object != null)
                        {
                            RawSMBiosData = rm_object.Properties["SMBiosData"].Value as Byte[];
                            break;
                        }
                    }
                    rmDataObjects.Dispose();

                    // Position counts bytes consumed from the original table. The buffer itself is
                    // shifted left after each structure, so the structure being examined always
                    // starts at index 0, with its type in byte 0 and its formatted length in byte
                    // 1.
                    int Position = 0;
                    while (Position < RawSMBiosDataSize)
                    {
                        //get Length
                        int Length = RawSMBiosData[1];
                        // next receives the bytes after the formatted section. It is one byte
                        // longer than the table, so that the double-zero scan below has room to
                        // read i + 1.
                        byte[] next = new byte[RawSMBiosDataSize + 1];

                        Buffer.BlockCopy(RawSMBiosData, Length, next, 0, RawSMBiosDataSize - Length);

                        //handle  00 00 00 都是一組
                        for (int i = 0; ; i++)
                        {
                            // SMBIOS ends each structure's string set with two zero bytes. The
                            // offset of the first such pair after the formatted section marks
                            // where the next structure begins.
                            if (next[i] == 0x00 && next[i + 1] == 0x00)
                            {
                                // Example: a Length of 0x10 with the double zero found at i = 5
                                // advances Position by 16 + 5 + 2 = 23 and shifts the buffer left
                                // by 23 bytes.
                                Position = Position + Length + i + 2;
                                // This is a copy within one array, and Buffer.BlockCopy handles
                                // overlapping source and destination. The tail bytes beyond the
                                // shifted length keep their old contents.
                                Buffer.BlockCopy(RawSMBiosData, Length + i + 2, RawSMBiosData, 0, RawSMBiosDataSize - (Length + i + 2));
                                break;
                            }
                        }

                        // The test runs after the shift, so it looks at the structure that now
                        // begins at index 0.
                        if (RawSMBiosData[0] == 172)
                        {
                            // Revision is built as "major.minor" from bytes 4 and 5, the minor in two
                            // digits. For example, bytes 2 and 85 give "2.85", and 2 and 9 "2.09".
                            SMBIOS172.Revision = RawSMBiosData[4].ToString() + "." + RawSMBiosData[5].ToString("00");
                            // The formatted section from offset 6 up to its length is read as
                            // 3-byte entries: a function ID, a support status and one unused byte.
                            // Example: a length of 12 gives entries at 6 and 9.
                            for (int i = 6; i < RawSMBiosData[1]; i = i + 3)
                            {

                                // RawSMBiosData[i] is Function ID , ref 172 Spec
                                int FunctionID = Convert.ToInt32(RawSMBiosData[i]);
                                // RawSMBiosData[i+1] is Support Status , ref 172 Spec
                                int SupportStatus = Convert.ToInt32(RawSMBiosData[i + 1]);
                                // RawSMBiosData[i+2] not need.
                                Convert.ToInt32(RawSMBiosData[i + 2]);

                                // IsFunctionSupport is set for function IDs 1 through 6 even when
                                // the status byte matches none of the listed values. In that case
                                // the text field keeps its earlier value.
                                if (FunctionID == 1)
                                {
                                    // For iRST, 0xFF means non-support; any other status is stored
                                    // as its decimal number.
                                    if (SupportStatus == 0xFF)
                                    {
                                        SMBIOS172.FunctionSupport.iRST = "Non-support";
                                    }
                                    else
                                    {
                                        SMBIOS172.FunctionSupport.iRST = SupportStatus.ToString();
                                    }
                                    SMBIOS172.IsFunctionSupport = true;
                                }
                                else if (FunctionID == 2)
                                {
                                    if (SupportStatus == 0x01)
                                    {
                                        SMBIOS172.FunctionSupport.WirelessConnection = "Generic";
                                    }
                                    else if (SupportStatus == 0x02)
                                    {
                                        SMBIOS172.FunctionSupport.WirelessConnection = "Instant connect";
                                    }
                                    else if (SupportStatus == 0x03)
                                    {
                                        SMBIOS172.FunctionSupport.WirelessConnection = "Always connect";
                                    }
                                    SMBIOS172.IsFunctionSupport = true;
                                }
                                else if (FunctionID == 3)
                                {
                                    if (SupportStatus == 0x01)
                                    {
                                        SMBIOS172.FunctionSupport.HDDCacheSolution = "iRST";
                                    }
                                    else if (SupportStatus == 0x02)
                                    {
                                        SMBIOS172.FunctionSupport.HDDCacheSolution = "Express Cache";
                                    }
                                    else if (SupportStatus == 0xFF)
                                    {
                                        SMBIOS172.FunctionSupport.HDDCacheSolution = "Non-support";
                                    }
                                    SMBIOS172.IsFunctionSupport = true;
                                }
                                else if (FunctionID == 4)
                                {
                                    if (SupportStatus == 0x01)
                                    {
                                        SMBIOS172.FunctionSupport.LANConnection = "Generic";
                                    }
                                    else if (SupportStatus == 0x03)
                                    {
                                        SMBIOS172.FunctionSupport.LANConnection = "Always connect";
                                    }
                                    SMBIOS172.IsFunctionSupport = true;
                                }
                                else if (FunctionID == 5)
                                {
                                    // For RAID mode a status of 0 is the RAID0 case and 0x0F the
                                    // other. The strings are stored exactly as written.
                                    if (SupportStatus == 0x00)
                                    {
                                        SMBIOS172.FunctionSupport.RAIDMode = "RAID0";
                                    }
                                    else if (SupportStatus == 0x0F)
                                    {
                                        SMBIOS172.FunctionSupport.RAIDMode = "nun RAID0";
                                    }
                                    SMBIOS172.IsFunctionSupport = true;
                                }
                                else if (FunctionID == 6)
                                {
                                    if (SupportStatus == 0x01)
                                    {
                                        SMBIOS172.FunctionSupport.SecondBattery = "Support";
                                    }
                                    else if (SupportStatus == 0xFF)
                                    {
                                        SMBIOS172.FunctionSupport.SecondBattery = "Non-support";
                                    }
                                    SMBIOS172.IsFunctionSupport = true;
                                }
                            }
                        }

                    }

                }
                // The searcher is disposed only on the normal path; an exception skips this line.
                rmObjectQuery.Dispose();
            }
            catch
            {

            }
        }
        #endregion

        #region CMD BIOSVersion
        /// <summary>
        /// Re-reads the whole SMBIOS table on each call before parsing the revision. That keeps the
        /// result current, but it also rewrites SMBIOS172.
        /// </summary>
        public bool WMIGetFunction_BIOSVersion(ref double version)
        {
            try
            {
                GetSMBIOSRawData();
                // Parsed with the invariant culture so that "2.85" reads as 2.85 on systems that
                // use a comma for decimals. The two-digit minor keeps numeric order: 2.09 is less
                // than 2.85.
                version = Convert.ToDouble(SMBIOS172.Revision, CultureInfo.InvariantCulture);
                Log.i("[WMIGetFunction_BIOSVersion] BIOS version is : " + version);
            }
            catch (Exception e)
            {
                e.ToString();

                // On a parse failure, false is returned and version keeps the caller's value. The
                // exception text is computed and discarded.
                return false;
            }
            return true;
        }
        #endregion

        #region Get Disable SystemDevice Status
        /// <summary>
        /// 透過BIOS取得目前disable device狀態
        /// </summary>
        /// <param name="state"></param>
        /// <returns></returns>
        public bool GetDisableDeviceStatus(ref int state, ref long errorcode)
        {
            // Command byte 3 alone, with no arguments, queries the disabled-device state through
            // APGeAction's GetFunction.
            int inputtemp = 0;
            inputtemp = 0x3;
            long outputtemp = 0;
            if (WMIGetFunction(inputtemp, ref outputtemp) == false)
            {
                errorcode = 0xFF;
                return false;
            }
            // Reply layout: error in the low byte and state in bits 8–23. Example: 0x0500 gives
            // state 5 with no error.
            if ((outputtemp & 0xFF) > 0)
            {
                errorcode = outputtemp & 0xFF;
                return false;
            }
            state = (int)((outputtemp >> 8) & 0xFFFF);
            errorcode = 0;
            return true;
        }
        #endregion

        #region USB Power-off Charging

        /// <summary>
        /// SetUSBChargeStatus
        /// </summary>
        /// <returns></returns>
        public bool SetUSBChargeStatus(int state, int value, ref long errorcode)
        {

            // Packs command byte 4, state in bits 8–15 and value in bits 16 and up. Example: state
            // 1 with value 2 gives 0x20104.
            long inputtemp = 0;
            long outputtemp = 0;

            inputtemp = ((long)4 | state << 8 | value << 16);
            if (WMISetFunction(inputtemp, ref outputtemp) == false)
            {
                errorcode = 0xFFFF;
                return false;
            }
            // On this set, the low 16 bits carry the error, not 24 as in SetDeviceState.
            if ((outputtemp & 0xFFFF) > 0)
            {
                errorcode = outputtemp & 0xFFFF;
                return false;
            }
            return true;
        }

        /// <summary>
        /// GetUSBChargeStatus
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool GetUSBChargeStatus(ref int state, ref int value, ref long errorcode)
        {
            // The read sends command byte 4 alone.
            int inputtemp = 0;
            inputtemp = 4;
            long outputtemp = 0;
            //function call
            if (WMIGetFunction(inputtemp, ref outputtemp) == false)
            {
                // A failed call reports 0xFFFF, but firmware errors are taken only from the low 8
                // bits.
                errorcode = 0xFFFF;
                return false;
            }
            // Reply layout: error in bits 0–7, state in bits 8–15 and value in bits 16–23.
            // Example: 0x020100 gives state 1 and value 2.
            if ((outputtemp & 0xFF) > 0)
            {
                errorcode = outputtemp & 0xFF;
                return false;
            }
            //state
            state = (int)((outputtemp >> 8) & 0xFF);
            //value
            value = (int)((outputtemp >> 16) & 0xFF);
            return true;
        }
        #endregion
        #region WMIGetFunction
        /// <summary>
        /// Takes a long, unlike the get helpers, so that a request can carry data above bit 31, as
        /// SetDeviceState's value field does. Each call locates the APGeAction instance afresh.
        /// </summary>
        public bool WMISetFunction(long input, ref long output)
        {
            try
            {
                ManagementObject o = GetInstance("APGeAction");
                InvokeMethodOptions opt = new InvokeMethodOptions();
                ManagementBaseObject inParams = null;
                ManagementBaseObject outParams = null;

                inParams = o.GetMethodParameters("SetFunction");
                // uiInput and uiOutput are the only parameters these firmware calls exchange. All
                // command selection is encoded in the bits of the integer.
                inParams.SetPropertyValue("uiInput", input);

                outParams = o.InvokeMethod("SetFunction", inParams, opt);
                output = Convert.ToInt64(outParams["uiOutput"]);
                return true;
            }
            catch
            {
                // Any exception yields false, and output keeps its previous value. Callers set
                // their own all-ones error code when they get false.
                return false;
            }
        }

        /// <summary>
        /// Same pattern as WMIGetFunction, but against the AlririoGenericMethod class. It is used
        /// for option and storage reads on newer firmware.
        /// </summary>
        public bool WMIGetFunction_AlririoGenericMethod(int input, ref long output)
        {
            try
            {
                ManagementObject o = GetInstance("AlririoGenericMethod");
                InvokeMethodOptions opt = new InvokeMethodOptions();
                ManagementBaseObject inParams = null;
                ManagementBaseObject outParams = null;

                // The input is an int, so only the low 32 bits of a request can be sent through
                // this helper.
                inParams = o.GetMethodParameters("GetFunction");
                inParams.SetPropertyValue("uiInput", input);

                outParams = o.InvokeMethod("GetFunction", inParams, opt);
                output = Convert.ToInt64(outParams["uiOutput"]);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// The read counterpart of WMISetFunction on APGeAction. It uses the same fresh-instance,
        /// catch-all-to-false handling.
        /// </summary>
        public bool WMIGetFunction(int input, ref long output)
        {
            try
            {
                ManagementObject o = GetInstance("APGeAction");
                InvokeMethodOptions opt = new InvokeMethodOptions();
                ManagementBaseObject inParams = null;
                ManagementBaseObject outParams = null;

                inParams = o.GetMethodParameters("GetFunction");
                inParams.SetPropertyValue("uiInput", input);

                outParams = o.InvokeMethod("GetFunction", inParams, opt);
                output = Convert.ToInt64(outParams["uiOutput"]);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Calls BIOSSetting.GetHardDrivesInformation with the port as StorageID and copies every
        /// output field to the caller. True means only that the call and the conversions completed;
        /// the firmware's verdict is in _errorcode.
        /// </summary>
        public bool WMIGetFunction_BIOS(int input, ref long _errorcode, ref ushort[] modelName, ref ushort[] SN, ref int size, ref int model_len, ref int SN_len)
        {
            try
            {
                ManagementObject o = GetInstance("BIOSSetting");
                InvokeMethodOptions opt = new InvokeMethodOptions();
                ManagementBaseObject inParams = null;
                ManagementBaseObject outParams = null;
                inParams = o.GetMethodParameters("GetHardDrivesInformation");
                inParams.SetPropertyValue("StorageID", input);
                outParams = o.InvokeMethod("GetHardDrivesInformation", inParams, opt);
                _errorcode = Convert.ToInt64(outParams["ReturnCode"]);
                // The as-cast leaves an array null when the property is missing or of a different
                // type. UnicodeToString then throws on it in the caller.
                modelName = outParams["ModelName"] as ushort[];
                SN = outParams["SerialNumber"] as ushort[];
                size = Convert.ToInt32(outParams["StorageSizeinGB"]);
                model_len = Convert.ToInt32(outParams["StringLengthforModelName"]);
                SN_len = Convert.ToInt32(outParams["StringLengthforSerialNumber"]);


                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Same outputs as WMIGetFunction_BIOS, but from the generic-method class's
        /// GetStorageInformation.
        /// </summary>
        public bool WMIGetFunction_BIOS_AlririoGenericMethod(int input, ref long _errorcode, ref ushort[] modelName, ref ushort[] SN, ref int size, ref int model_len, ref int SN_len)
        {
            try
            {
                ManagementObject o = GetInstance("AlririoGenericMethod");
                InvokeMethodOptions opt = new InvokeMethodOptions();
                ManagementBaseObject inParams = null;
                ManagementBaseObject outParams = null;

                inParams = o.GetMethodParameters("GetStorageInformation");
                inParams.SetPropertyValue("StorageID", input);
                // The port value is also written to Reserved, so both parameters carry the same
                // value.
                inParams.SetPropertyValue("Reserved", input);

                outParams = o.InvokeMethod("GetStorageInformation", inParams, opt);

                _errorcode = Convert.ToInt64(outParams["ReturnCode"]);
                modelName = outParams["ModelName"] as ushort[];
                SN = outParams["SerialNumber"] as ushort[];
                size = Convert.ToInt32(outParams["StorageSizeinGB"]);
                model_len = Convert.ToInt32(outParams["StringLengthforModelName"]);
                SN_len = Convert.ToInt32(outParams["StringLengthforSerialNumber"]);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the first instance of the class whose InstanceName is set. A new scope and query
        /// are built on every call, so each WMI request pays for a connect.
        /// </summary>
        private ManagementObject GetInstance(string ClassName)
        {
            ManagementObject o = new ManagementObject();
            //set connection Options (use Local User)
            ConnectionOptions options = new ConnectionOptions();
            // The options object is changed after the scope is built from it, and Connect runs
            // only after both settings are in place.
            ManagementScope scope = new ManagementScope("\\root\\wmi", options);
            options.Impersonation = ImpersonationLevel.Impersonate;
            options.EnablePrivileges = true;
            //connection WMI 
            scope.Connect();
            //計算 vaild instance name
            WqlObjectQuery query = new WqlObjectQuery("select * from " + ClassName);
            ManagementObjectSearcher rmObjectQuery = new ManagementObjectSearcher(scope, query);
            ManagementObjectCollection rmObjects = rmObjectQuery.Get();
            foreach (ManagementObject rm_object in rmObjects)
            {
                // Instances without an InstanceName are skipped. If none qualifies, the unbound
                // ManagementObject created at the top is returned.
                if ((rm_object != null) && (rm_object["InstanceName"] != null))
                {
                    o = rm_object;
                    break;
                }
            }

            // The instance found is handed to the caller, so only the collection is released.
            rmObjects.Dispose();
            rmObjectQuery.Dispose();

            // The searcher and collection are disposed before returning, but the returned instance
            // is used afterwards by the caller's method invocation.
            return o;

        }


        /// <summary>
        /// Asks BIOSSetting for the model name of a boot disk by DiskNumber, with the fixed command
        /// string "HDD".
        /// </summary>
        public bool GetBootDeviceModelName(ref string ModelName, ref uint output, UInt16 DiskNumber)
        {
            try
            {
                ManagementObject o = GetInstance("BIOSSetting");
                InvokeMethodOptions opt = new InvokeMethodOptions();
                ManagementBaseObject inParams = null;
                ManagementBaseObject outParams = null;

                inParams = o.GetMethodParameters("GetBootDeviceModelName");
                inParams.SetPropertyValue("Command", "HDD");
                inParams.SetPropertyValue("DiskNumber", DiskNumber);
                outParams = o.InvokeMethod("GetBootDeviceModelName", inParams, opt);

                output = Convert.ToUInt32(outParams["ReturnCode"]);
                // A nonzero ReturnCode is returned in output along with false, and ModelName is
                // left untouched.
                if (output != 0)
                {
                    return false;
                }

                // A null ModelName still counts as success, and the caller's string is kept.
                if (outParams["ModelName"] != null)
                {
                    ModelName = outParams["ModelName"].ToString();
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Mirrors GetBootDeviceModelName but reads SerialNum. A nonzero ReturnCode yields false,
        /// and a null serial leaves the caller's value.
        /// </summary>
        public bool GetBootDeviceSerialNumber(ref string SerialNum, ref uint output, UInt16 DiskNumber)
        {
            try
            {
                ManagementObject o = GetInstance("BIOSSetting");
                InvokeMethodOptions opt = new InvokeMethodOptions();
                ManagementBaseObject inParams = null;
                ManagementBaseObject outParams = null;

                inParams = o.GetMethodParameters("GetBootDeviceSerialNumber");
                inParams.SetPropertyValue("Command", "HDD");
                inParams.SetPropertyValue("DiskNumber", DiskNumber);
                outParams = o.InvokeMethod("GetBootDeviceSerialNumber", inParams, opt);

                output = Convert.ToUInt32(outParams["ReturnCode"]);
                if (output != 0)
                {
                    return false;
                }

                if (outParams["SerialNum"] != null)
                {
                    SerialNum = outParams["SerialNum"].ToString();
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Reads the battery's health and calibration flags from BatteryControl. Which outputs are
        /// written depends on uFunctionList; fields that a case does not touch keep the caller's
        /// values.
        /// </summary>
        public bool GetBatteryHealthControlStatus(uint BatteryIndex, int SupportQuery, ref uint output, ref int HealthMode, ref int CalibrationMode, ref bool HealthStatus, ref bool CalibrationStatus)
        {
            try
            {
                ManagementObject o = GetInstance("BatteryControl");
                InvokeMethodOptions opt = new InvokeMethodOptions();
                ManagementBaseObject inParams = null;
                ManagementBaseObject outParams = null;
                // The method's reserved input is sent as two zeros. The loop only repeats the
                // zeroing that new uint[2] already did.
                UInt32[] uReserved = new uint[2];

                for (int i = 0; i < uReserved.Length; i++)
                {
                    uReserved[i] = 0;
                }

                inParams = o.GetMethodParameters("GetBatteryHealthControlStatus");
                inParams.SetPropertyValue("uBatteryNo", BatteryIndex);
                inParams.SetPropertyValue("uFunctionQuery", SupportQuery);
                inParams.SetPropertyValue("uReserved", uReserved);
                outParams = o.InvokeMethod("GetBatteryHealthControlStatus", inParams, opt);

                // Copies the first two bytes of the uReturn byte array. Only byte 0 is used
                // afterwards, as the error code. A shorter array throws, and that becomes false.
                int[] uReturn = new int[2];
                int uReturn_index = 0;
                int data_index = 0;
                while (uReturn_index < 2)
                {
                    uReturn[data_index] = ((byte[])outParams["uReturn"])[uReturn_index];
                    uReturn_index++;
                    data_index++;
                }
                // uFunctionList acts as a bit set: 1 is health only, 2 is calibration only, and 3
                // is both.
                UInt32 uFunctionList = Convert.ToUInt32(outParams["uFunctionList"]);

                // Copies five status bytes. Byte 0 is the health flag and byte 1 the calibration
                // flag; bytes 2–4 are read but not used.
                int[] uFunctionStatus = new int[5];
                int uFunctionStatus_index = 0;
                int uFunctionStatus2_index = 0;
                while (uFunctionStatus_index < 5)
                {
                    uFunctionStatus[uFunctionStatus2_index] = ((byte[])outParams["uFunctionStatus"])[uFunctionStatus_index];
                    uFunctionStatus_index++;
                    uFunctionStatus2_index++;
                }

                // A nonzero first return byte is passed back as output with false, before any mode
                // or status is written.
                if (uReturn[0] > 0)
                {
                    output = (uint)uReturn[0];
                    return false;
                }
                output = (uint)uReturn[0];

                // Example: uFunctionList 1 with status byte 0 equal to 3 sets HealthMode 1 and
                // HealthStatus true, leaving the calibration outputs unchanged.
                if (uFunctionList == 1)
                {
                    HealthMode = 1;
                    if (uFunctionStatus[0] > 0)
                    {
                        HealthStatus = true;
                    }
                    else
                    {
                        HealthStatus = false;
                    }
                }
                else if (uFunctionList == 2)
                {
                    CalibrationMode = 2;
                    if (uFunctionStatus[1] > 0)
                    {
                        CalibrationStatus = true;
                    }
                    else
                    {
                        CalibrationStatus = false;
                    }
                }
                else if (uFunctionList == 3)
                {
                    // Case 3 fills both mode outputs and both status outputs.
                    HealthMode = 1;
                    CalibrationMode = 2;

                    if (uFunctionStatus[0] > 0)
                    {
                        HealthStatus = true;
                    }
                    else
                    {
                        HealthStatus = false;
                    }

                    if (uFunctionStatus[1] > 0)
                    {
                        CalibrationStatus = true;
                    }
                    else
                    {
                        CalibrationStatus = false;
                    }
                }
                else
                {
                    // Any other list value marks both modes as 255 and leaves both status flags as
                    // the caller passed them.
                    HealthMode = 255;
                    CalibrationMode = 255;
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Turns one health-control function on or off through
        /// BatteryControl.SetBatteryHealthControl. FunctionMask selects the function, and Status
        /// becomes the flag 1 or 0.
        /// </summary>
        public bool WMISetBatteryHealthControlstatus(uint BatteryIndex, int FunctionMask, bool Status, ref uint errorcode)
        {
            try
            {
                UInt32 output = 0;
                ManagementObject o = GetInstance("BatteryControl");
                InvokeMethodOptions opt = new InvokeMethodOptions();
                ManagementBaseObject inParams = null;
                ManagementBaseObject outParams = null;

                int statusFlag = 0;
                if (Status)
                {
                    statusFlag = 1;
                }
                else
                {
                    statusFlag = 0;
                }

                // This setter sends five reserved zeros as uReservedIn, where the getter sends
                // two.
                UInt32[] uReserved = new uint[5];

                for (int i = 0; i < uReserved.Length; i++)
                {
                    uReserved[i] = 0;
                }

                inParams = o.GetMethodParameters("SetBatteryHealthControl");
                inParams.SetPropertyValue("uBatteryNo", BatteryIndex);
                inParams.SetPropertyValue("uFunctionMask", FunctionMask);
                inParams.SetPropertyValue("uFunctionStatus", statusFlag);
                inParams.SetPropertyValue("uReservedIn", uReserved);
                outParams = o.InvokeMethod("SetBatteryHealthControl", inParams, opt);
                output = Convert.ToUInt32(outParams["uReturn"]);
                // A nonzero uReturn is the firmware's error and gives false. errorcode is written
                // on both outcomes but stays unchanged when an exception occurs.
                if (output > 0)
                {
                    errorcode = output;
                    return false;
                }
                errorcode = output;
                return true;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Runs the prepared MSPower_DeviceEnable query again and returns a new collection. The
        /// caller owns that collection and is responsible for disposing it.
        /// </summary>
        public ManagementObjectCollection GetPowerManagementCollection()
        {

            return queryPowerManagement.Get();
        }

        /// <summary>
        /// Same as above for MSPower_DeviceWakeEnable. No try block surrounds the query, so WMI
        /// errors reach the caller.
        /// </summary>
        public ManagementObjectCollection GetWakeManagementCollection()
        {
            return queryWake.Get();
        }
        #endregion
    }

}
