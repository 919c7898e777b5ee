/*
 * Reads a device's driver values from the registry key that SetupDiOpenDevRegKey opens for a
 * device info set and element. GetDriverData reads all seven named values into a DriverRegData,
 * while GetDriverPropertyValue reads just one. Both hand each value name to GetRegistryKeyValue,
 * which asks the registry for the size first and then the data. They close the key once they have
 * read from it.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace DiagnosticPlugin
{
    public class DeviceRegistry
    {
        #region Constants

        internal const uint ERROR_SUCCESS = 0;
        internal const uint DICS_FLAG_GLOBAL = 0x00000001;
        internal const uint DIREG_DEV = 0x00000001;
        internal const uint DIREG_DRV = 0x00000002;
        internal const uint KEY_READ = 0x20019;

        /// <summary>
        /// Compared with the handle SetupDiOpenDevRegKey returns. Both sides go through ToInt32, so
        /// a returned -1 matches.
        /// </summary>
        internal IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);

        #endregion Constants

        #region Registry properties

        public struct DriverRegData
        {
            public string sDriverDate;
            public string sDriverDesc;
            public string sInfPath; 
            public string sInfSection;
            public string sProviderName;
            public string sDriverVersion;
            public string sMatchingDeviceId;
        }

        public enum DriverRegPropertyName
        {
            DriverDate,
            DriverDesc,
            InfPath,
            InfSection,
            ProviderName,
            DriverVersion,
            MatchingDeviceId
        }

        #endregion Registry properties

        #region Constructors

        public DeviceRegistry()
        {
            
        }

        #endregion Constuctors

        #region Methods

        /// <summary>
        /// Get driver device Info from registry for a specific device.
        /// </summary>
        /// <param name="hDevInfo"></param>
        /// <param name="DevInfoData"></param>
        /// <returns>DriverRegData</returns>
        public DriverRegData GetDriverData(IntPtr hDevInfo, ref Win32Wrapper.SP_DEVINFO_DATA DevInfoData)
        {
            // If the key cannot be opened, every field keeps its default null, so callers get null
            // strings and not an exception.
            DriverRegData DriverData = new DriverRegData();
            IntPtr hKey = Win32Wrapper.SetupDiOpenDevRegKey(hDevInfo, ref DevInfoData, DICS_FLAG_GLOBAL, 0, DIREG_DRV, KEY_READ);

            if (hKey.ToInt32() != INVALID_HANDLE_VALUE.ToInt32())
            {
                // Each registry value name is the enum member's name as text, so
                // DriverRegPropertyName.InfPath looks up "InfPath".
                DriverData.sDriverDate      = GetRegistryKeyValue(hKey, DriverRegPropertyName.DriverDate.ToString());
                DriverData.sDriverDesc      = GetRegistryKeyValue(hKey, DriverRegPropertyName.DriverDesc.ToString());
                DriverData.sDriverVersion   = GetRegistryKeyValue(hKey, DriverRegPropertyName.DriverVersion.ToString());
                DriverData.sInfPath         = GetRegistryKeyValue(hKey, DriverRegPropertyName.InfPath.ToString());
                DriverData.sInfSection      = GetRegistryKeyValue(hKey, DriverRegPropertyName.InfSection.ToString());
                DriverData.sMatchingDeviceId = GetRegistryKeyValue(hKey, DriverRegPropertyName.MatchingDeviceId.ToString());
                DriverData.sProviderName    = GetRegistryKeyValue(hKey, DriverRegPropertyName.ProviderName.ToString());

                // Closed only inside this branch, because an invalid handle was never opened.
                Win32Wrapper.RegCloseKey(hKey);
            }

            return DriverData;
        }

        public string GetDriverPropertyValue(IntPtr hDevInfo, ref Win32Wrapper.SP_DEVINFO_DATA DevInfoData, DriverRegPropertyName DriverPropertyName)
        {
            // Stays empty when the key cannot be opened or the value has no data.
            string sRegValue = String.Empty;
            IntPtr hKey = Win32Wrapper.SetupDiOpenDevRegKey(hDevInfo, ref DevInfoData, DICS_FLAG_GLOBAL, 0, DIREG_DRV, KEY_READ);

            if (hKey.ToInt32() != INVALID_HANDLE_VALUE.ToInt32())
            {
                sRegValue = GetRegistryKeyValue(hKey, DriverPropertyName.ToString());
                
                Win32Wrapper.RegCloseKey(hKey);
            }

            return sRegValue;
        }

        private string GetRegistryKeyValue(IntPtr hDevRegKey, string sPropertyName)
        {
            string sPropertyStringValue = String.Empty;
            
            // Get buffer size for reg key value           
            IntPtr DataBuf = IntPtr.Zero;
            int iDataBufSize = 0;
            RegistryValueKind rvkRegPropertyType = RegistryValueKind.Unknown;
            // The first call passes a null buffer, so it only reports the value's size in
            // iDataBufSize. A missing value leaves the size at 0, and the read is skipped.
            Win32Wrapper.RegQueryValueEx(hDevRegKey, sPropertyName, 0, ref rvkRegPropertyType, IntPtr.Zero, ref iDataBufSize);

            if (iDataBufSize > 0)
            {
                DataBuf = Marshal.AllocHGlobal(iDataBufSize);

                // The second call fills the buffer. On any non-zero status the result stays empty.
                if (Win32Wrapper.RegQueryValueEx(hDevRegKey, sPropertyName, 0, ref rvkRegPropertyType, DataBuf, ref iDataBufSize) == ERROR_SUCCESS)
                {
                    switch (rvkRegPropertyType)
                    {
                        case RegistryValueKind.String:
                            sPropertyStringValue = Marshal.PtrToStringAnsi(DataBuf);
                            break;
                        // DWord and QWord values become decimal text, so a DWord holding 0x10
                        // gives "16".
                        case RegistryValueKind.DWord:
                            sPropertyStringValue = Marshal.ReadInt32(DataBuf).ToString();
                            break;
                        case RegistryValueKind.QWord:
                            sPropertyStringValue = Marshal.ReadInt64(DataBuf).ToString();
                            break;
                        // Any other kind, such as binary or multi-string, gives an empty string.
                        default:
                            break;
                    }
                }

                // Freed whether the read succeeded or not, since the buffer was allocated either
                // way.
                Marshal.FreeHGlobal(DataBuf);
            }

            return sPropertyStringValue;
        }

        #endregion Methods

    }
}
