using LogDebug;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using ADCommonType;

namespace DiagnosticPlugin
{
    public class PnPDeviceHandler
    {
        /// <summary>
        /// SetupDiGetClassDevs returns -1 on failure, so the handle is compared as a 64-bit value
        /// to cover both 32-bit and 64-bit processes.
        /// </summary>
        private const Int64 INVALID_HANDLE_VALUE = -1;
        private const Int32 BUFFER_SIZE = 1024;
        /// <summary>
        /// Condition flags are separate bits, so they can be combined with OR, for example 1 | 16 =
        /// 17.
        /// </summary>
        public const int CON_ENUM_ALL_PNP_DEV = 1;
        public const int CON_GET_DRIVER_DATA = 16;
        /// <summary>
        /// This flag turns the child search off, so leaving it unset means children are searched.
        /// </summary>
        public const int CON_NOT_FIND_CHILD_DEV = 256;

        public PnPDeviceHandler() { }

        ~PnPDeviceHandler() { }
        #region Class public Functions

        /// <summary>
        /// Enumation PnP devices via device GUID
        /// Public Call : GetDevicesList
        /// </summary>
        /// <param name="mPnPDeviceList">PnP Device List</param>
        /// <param name="_DevInterfaceGuid">DeviceInterfaceGUID</param>
        /// <returns>boolean via success true</returns>
        public bool EnumPnPDevices(ref List<PnPDevice> mPnPDeviceList, DeviceInterfaceGUID _DevInterfaceGuid)
        {
            // An enum value with no mapping in GetDeviceInterfaceGuid gives Guid.Empty, which is
            // treated as a failure.
            Guid _GUID = GetDeviceInterfaceGuid(_DevInterfaceGuid);
            if (_GUID == Guid.Empty)
            {
                return false;
            }
            return StartEnumPnPDevices(ref mPnPDeviceList, _GUID, string.Empty);
        }

		/// <summary>
		/// Enumation PnP devices via device class
		/// Public Call : GetDevicesList
		/// </summary>
		/// <param name="mPnPDeviceList">PnP Device List</param>
		/// <param name="sDeviceClass">Device Class</param>
		/// <returns>boolean via success true</returns>
		public bool EnumPnPDevices(ref List<PnPDevice> mPnPDeviceList, string sDeviceClass)
        {
            // A null class passes the first comparison and is caught by the second.
            if (sDeviceClass == string.Empty || sDeviceClass == null)
            {
                return false;
            }
            // Guid.Empty sends the search to the all-classes branch, filtered by class name.
            return StartEnumPnPDevices(ref mPnPDeviceList, Guid.Empty, sDeviceClass);
        }

        /// <summary>
        /// Enumation PnP device interfaces via GUIDs which are derived via DeviceInterfaceGUID
        /// Public Call : GetDevicesList
        /// </summary>
        /// <param name="rPnPDeviceInterfaceList">PnP Device Interface List</param>
        /// <param name="_DevInterfaceGuid">DeviceInterfaceGUID</param>
        /// <returns>boolean via success true</returns>
        public bool EnumPnPDeviceInterfaces(ref List<PnPDeviceInterface> rPnPDeviceInterfaceList, DeviceInterfaceGUID _DevInterfaceGuid)
        {
            Boolean bSuccess = true;
            IntPtr DevicesHandle = IntPtr.Zero;
            Guid _GUID = GetDeviceInterfaceGuid(_DevInterfaceGuid);
            Win32Wrapper.SP_DEVINFO_DATA mSearchDevInfoDataNode;

            if (_GUID == Guid.Empty)
            {
                return false;
            }

            //Request a list of devices in the Device Interface class
            DevicesHandle = Win32Wrapper.SetupDiGetClassDevs(ref _GUID, IntPtr.Zero, IntPtr.Zero,
                ((uint)(Win32Wrapper.DIGCF_PRESENT | Win32Wrapper.DIGCF_DEVICEINTERFACE)));

            // If SetupDiGetClassDevs fails, nothing is enumerated and the result is false.
            if (DevicesHandle.ToInt64() != INVALID_HANDLE_VALUE)
            {
                mSearchDevInfoDataNode = new Win32Wrapper.SP_DEVINFO_DATA();
                mSearchDevInfoDataNode.cbSize = (UInt32)Marshal.SizeOf(mSearchDevInfoDataNode);

                Win32Wrapper.SP_DEVICE_INTERFACE_DATA _SP_DevInterfaceData;
                _SP_DevInterfaceData = new Win32Wrapper.SP_DEVICE_INTERFACE_DATA();
                _SP_DevInterfaceData.cbSize = (UInt32)Marshal.SizeOf(_SP_DevInterfaceData);

                UInt32 DeviceIndex = 0;
                int nEmptyBytes = 0;

                // Go through all of the devices in the class, and request information about them
				Win32Wrapper.SP_DEVICE_INTERFACE_DETAIL_DATA _SP_DevInterfaceDetailData = new Win32Wrapper.SP_DEVICE_INTERFACE_DETAIL_DATA();

				while (Win32Wrapper.SetupDiEnumDeviceInterfaces(DevicesHandle, IntPtr.Zero, ref _GUID, DeviceIndex, ref _SP_DevInterfaceData))
                {
                    // This first call passes no buffer, only to learn the required detail size in
                    // nEmptyBytes.
                    Win32Wrapper.SetupDiGetDeviceInterfaceDetail(DevicesHandle, ref _SP_DevInterfaceData, IntPtr.Zero, 0, ref nEmptyBytes, IntPtr.Zero);

                    // If required buffer size is set, continue
                    if (nEmptyBytes == 0)
                    {
                        // A zero size ends the whole enumeration with false, and interfaces
                        // already added stay in the list.
                        bSuccess = false;
                        break;
                    }

                    uint nRequestBytes = Convert.ToUInt32(nEmptyBytes);

                    // cbSize must be the size of the fixed header for this process's bitness: 8 in
                    // a 64-bit process, 6 in a 32-bit one with packed layout. It is not the full
                    // buffer size.
                    _SP_DevInterfaceDetailData.cbSize = (UInt32)(IntPtr.Size == 8 ? 8 : 6);

                    // The same call also fills mSearchDevInfoDataNode, which the PnPDevice
                    // constructor below depends on.
                    if (!Win32Wrapper.SetupDiGetDeviceInterfaceDetail(DevicesHandle, ref _SP_DevInterfaceData, ref _SP_DevInterfaceDetailData, nRequestBytes, ref nEmptyBytes, ref mSearchDevInfoDataNode))
                    {
                        bSuccess = false;
                        break;
                    }

                    // Save the device path, flags, and InterfaceClassGuid. The DevicePath property contains the information Windows requires
                    // for other API calls like CreateFile to access the device.
                    PnPDeviceInterface mDevInterface;
                    mDevInterface = new PnPDeviceInterface();

                    mDevInterface.DevicePath = _SP_DevInterfaceDetailData.devicePath;
                    mDevInterface.flags = _SP_DevInterfaceData.flags;
                    mDevInterface.InterfaceClassGuid = _SP_DevInterfaceData.interfaceClassGuid;

                    //To retrieve device information
                    try
                    {
                        mDevInterface.Device = new PnPDevice(DevicesHandle, mSearchDevInfoDataNode);
                    }
                    catch
                    {
                        Win32Wrapper.SetupDiDestroyDeviceInfoList(DevicesHandle);
                        throw;
                    }

                    //store each interface as found
                    rPnPDeviceInterfaceList.Add(mDevInterface);
                    // The index is increased only on success; any failure breaks out of the loop
                    // before this point.
                    DeviceIndex++;
                }

                Win32Wrapper.SetupDiDestroyDeviceInfoList(DevicesHandle);
            }
            else
            {
                bSuccess = false;
            }
            return bSuccess;
        }

        /// <summary>
        /// This function will find all devices as pnp
        /// </summary>
        /// <param name="mPnPDeviceList">PnP Device List</param>
        /// <param name="dwCondition">ConsID ALL_PNP or/and CON_GET_DRIVER_DATA</param>
        /// <returns>boolean via success true</returns>
        public bool EnumAllPnPDevicesWithCondition(ref List<PnPDevice> mPnPDeviceList, UInt32 dwCondition)
        {
            return StartEnumPnPDevices(ref mPnPDeviceList, Guid.Empty, string.Empty, dwCondition);
        }
		#endregion

		#region Class Private Functions and Const

        /// <summary>
        /// Starting enumation PnP devices via the provided parameters
        /// </summary>
        /// <param name="mPnPDeviceList">PnP Device List</param>
        /// <param name="dwCondition">This is required when you use this class to like Mouse</param>
        /// <returns>boolean via success true</returns>
        private bool StartEnumPnPDevices(ref List<PnPDevice> mPnPDeviceList, Guid _GUID, string _DeviceClass, uint dwCondition = 0)
        {
            Boolean bSuccess = false;

            IntPtr mDevicesHandle = IntPtr.Zero;
            //Retrieving the dwCondition conditions
            Boolean bGetAll = (dwCondition & CON_ENUM_ALL_PNP_DEV) == CON_ENUM_ALL_PNP_DEV;
            Boolean bGetDrvData = (dwCondition & CON_GET_DRIVER_DATA) == CON_GET_DRIVER_DATA;
            // The logic is inverted: setting the bit means no children are searched.
            Boolean bGetchild = (dwCondition & CON_NOT_FIND_CHILD_DEV) != CON_NOT_FIND_CHILD_DEV;

			try
            {
                //Check whether requirement based only on GUID
                if (_GUID != Guid.Empty)
                {
                    //Request a list of devices in the GUID class
                    mDevicesHandle = Win32Wrapper.SetupDiGetClassDevs(ref _GUID, IntPtr.Zero, IntPtr.Zero,
                       (uint)(Win32Wrapper.DIGCF_PRESENT | Win32Wrapper.DIGCF_DEVICEINTERFACE));
                }
                else
                {
                    //Request a list of devices in all classes
                    mDevicesHandle = Win32Wrapper.SetupDiGetClassDevs(ref _GUID, IntPtr.Zero, IntPtr.Zero,
                       (uint)(Win32Wrapper.DIGCF_ALLCLASSES | Win32Wrapper.DIGCF_PRESENT));
                }

                
                // On an invalid handle bSuccess stays false and the list is left as it was.
                if (mDevicesHandle.ToInt64() != INVALID_HANDLE_VALUE)
                {
					Win32Wrapper.SP_DEVINFO_DATA mSearchDevInfoDataNode = new Win32Wrapper.SP_DEVINFO_DATA();
					mSearchDevInfoDataNode.cbSize = (UInt32)Marshal.SizeOf(mSearchDevInfoDataNode);

                    //Prepare all driver information if bGetDrvData = true
                    DeviceRegistry _DriverRegInfoHandler = null;
                    // A single driver-registry handler is shared by every device in this
                    // enumeration.
                    if (bGetDrvData)
                    {
                        _DriverRegInfoHandler = new DeviceRegistry();
                    }

                    // The loop ends at the first index at which SetupDiEnumDeviceInfo returns
                    // false.
                    UInt32 DeviceIndex = 0;
					// Go through all of the devices in the class, and request information about them
					while (Win32Wrapper.SetupDiEnumDeviceInfo(mDevicesHandle, DeviceIndex, ref mSearchDevInfoDataNode))
                    {
                        //Check whether requirement based only on GUID
                        if (_GUID != Guid.Empty)
                        {
                            //To retrieve device information regardless _DeviceClass
                            PnPDevice _PnPDev = new PnPDevice(mDevicesHandle, mSearchDevInfoDataNode);

                            //store the device as found
                            
                            mPnPDeviceList.Add(_PnPDev);
						}
						else if (bGetAll | bGetDrvData && _DeviceClass == string.Empty)
                        {
                            //To retrieve device information regardless _DeviceClass
							PnPDevice _PnPDev = new PnPDevice(mDevicesHandle, mSearchDevInfoDataNode, bGetchild, _DriverRegInfoHandler);
                            //store the device as found
							
							mPnPDeviceList.Add(_PnPDev);
						}
						else
                        {
                            //To retrieve device information only it matches with _DeviceClass
                            bool bAdd = false;

							// A device that does not match is still partly built and then dropped,
							// because bAdd stays false.
							PnPDevice _PnPDev = new PnPDevice(mDevicesHandle, mSearchDevInfoDataNode, _DeviceClass, ref bAdd);
							if (bAdd)
                            {
								//store the device as found
								
								mPnPDeviceList.Add(_PnPDev);
                            }
                        }

                        DeviceIndex++;
                    }
                    // If an exception is thrown in the loop, the catch below destroys the list and
                    // the result is false.
                    Win32Wrapper.SetupDiDestroyDeviceInfoList(mDevicesHandle);
                    bSuccess = true;
                }
            }
            catch(Exception)
            {
                // Any exception, including one from a nested PnPDevice constructor, turns into
                // false, and the list may already hold some devices.
                if (mDevicesHandle != IntPtr.Zero && mDevicesHandle.ToInt64() != INVALID_HANDLE_VALUE)
                {
                    Win32Wrapper.SetupDiDestroyDeviceInfoList(mDevicesHandle);
                }
                bSuccess = false;
            }
            return bSuccess;
        }
        #endregion

        #region Utils
        /// <summary>
        /// Each enum value maps to a fixed GUID, and any unmapped value gives Guid.Empty, which
        /// callers treat as a failure.
        /// </summary>
        public static Guid GetDeviceInterfaceGuid(DeviceInterfaceGUID _DevInterfaceGuid)
        {
            Guid mGuid = Guid.Empty;
            switch (_DevInterfaceGuid)
            {
                case DeviceInterfaceGUID.GUID_DEVINTERFACE_DISK:
                    {
                        mGuid = new Guid(0x53F56307, 0xB6BF, 0x11D0, 0x94, 0xF2, 0x00, 0xA0, 0xC9, 0x1E, 0xFB, 0x8B);
                        break;
                    }
                case DeviceInterfaceGUID.GUID_DEVINTERFACE_CDROM:
                    {
                        mGuid = new Guid(0x53F56308, 0xB6BF, 0x11D0, 0x94, 0xF2, 0x00, 0xA0, 0xC9, 0x1E, 0xFB, 0x8B);
                        break;
                    }
                case DeviceInterfaceGUID.GUID_DEVINTERFACE_PARTITION:
                    {
                        mGuid = new Guid(0x53F5630A, 0xB6BF, 0x11D0, 0x94, 0xF2, 0x00, 0xA0, 0xC9, 0x1E, 0xFB, 0x8B);
                        break;
                    }
                case DeviceInterfaceGUID.GUID_DEVINTERFACE_USB_HOST_CONTROLLER:
                    {
                        mGuid = new Guid(0x3abf6f2d, 0x71c4, 0x462a, 0x8a, 0x92, 0x1e, 0x68, 0x61, 0xe6, 0xaf, 0x27);
                        break;
                    }
                case DeviceInterfaceGUID.GUID_DEVINTERFACE_USB_HUB:
                    {
                        mGuid = new Guid(0xf18a0e88, 0xc30c, 0x11d0, 0x88, 0x15, 0x00, 0xa0, 0xc9, 0x06, 0xbe, 0xd8);
                        break;
                    }
                case DeviceInterfaceGUID.GUID_DEVINTERFACE_USB_DEVICE:
                    {
                        mGuid = new Guid(0xA5DCBF10, 0x6530, 0x11D2, 0x90, 0x1F, 0x00, 0xC0, 0x4F, 0xB9, 0x51, 0xED);
                        break;
                    }
                case DeviceInterfaceGUID.GUID_DEVINTERFACE_NET:
                    {
                        mGuid = new Guid(0xCAC88484, 0x7515, 0x4C03, 0x82, 0xE6, 0x71, 0xA8, 0x7A, 0xBA, 0xC3, 0x61);
                        break;
                    }
                case DeviceInterfaceGUID.GUID_DEVINTERFACE_MONITOR:
                    {
                        mGuid = new Guid(0xE6F07B5F, 0xEE97, 0x4a90, 0xB0, 0x76, 0x33, 0xF5, 0x7B, 0xF4, 0xEA, 0xA7);
                        break;
                    }
                case DeviceInterfaceGUID.GUID_DEVINTERFACE_MOUSE:
                    {
                        mGuid = new Guid(0x378DE44C, 0x56EF, 0x11D1, 0xBC, 0x8C, 0x00, 0xA0, 0xC9, 0x14, 0x05, 0xDD);
                        break;
                    }
                case DeviceInterfaceGUID.GUID_DEVINTERFACE_KEYBOARD:
                    {
                        mGuid = new Guid(0x884b96c3, 0x56ef, 0x11d1, 0xbc, 0x8c, 0x00, 0xa0, 0xc9, 0x14, 0x05, 0xdd);
                        break;
                    }
                case DeviceInterfaceGUID.GUID_DEVINTERFACE_IMAGE:
                    {
                        mGuid = new Guid(0x6bdd1fc6, 0x810F, 0x11d0, 0xBE, 0xC7, 0x08, 0x00, 0x2b, 0xE2, 0x09, 0x2F);

                        break;
                    }
                case DeviceInterfaceGUID.GUID_DEVINTERFACE_SYSTEM:
                    {
                        mGuid = new Guid(0x4D36E97D, 0xE325, 0x11CE, 0xBF, 0xC1, 0x08, 0x00, 0x2B, 0xE1, 0x03, 0x18);
                        break;
                    }
                case DeviceInterfaceGUID.GUID_DEVICE_BATTERY:
                    {
                        mGuid = new Guid(0x72631e54, 0x78A4, 0x11d0, 0xbc, 0xf7, 0x00, 0xaa, 0x00, 0xb7, 0xb3, 0x2a);
                        break;
                    }
                default:
                    return Guid.Empty;
            }
            return mGuid;
        }

        #endregion
    }
}
