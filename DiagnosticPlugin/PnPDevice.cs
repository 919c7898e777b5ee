using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using LogDebug;
using System.Text;

namespace DiagnosticPlugin
{
    /// <summary>
    /// Storage of device information retrieved from SetupDiGetDeviceRegistryProperty()
    ///     + CM_Get_DevNode_Registry_PropertyA()
    /// </summary>
    public class PnPDevice
    {
        /// <summary>
        /// Handle of the device node in the Configuration Manager tree; the CM_Get_Child,
        /// CM_Get_Sibling and CM_Get_Parent walks all start from it.
        /// </summary>
        private int DevInst = 0;

        private string _FriendlyName = string.Empty;
        private string _DeviceDesc = string.Empty;
        private string _HardwareID = string.Empty;
        private string _DeviceInstancePath = string.Empty;
        private string _Manufacturer = string.Empty;
        private string _DeviceClass = string.Empty;
        private string _DeviceClassGuid = string.Empty;
        private string _DeviceDriverKey = string.Empty;
        private string _DevicePhysicalObjectName = string.Empty;
        private string _DeviceServiceName = string.Empty;
        private string _EnumeratorName = string.Empty;
        private string _LocationInformation = string.Empty;
        private string _Capabilities = string.Empty;
        private string _ParentDeviceID = string.Empty;
        /// <summary>
        /// Stays null, not empty, when no child is found or the child search is skipped, so callers
        /// of ChildernDevices must check for null.
        /// </summary>
        private List<PnPDevice> _ChildDevice = null;
        public DeviceRegistry.DriverRegData _DeviceDriverInfo; //Store Driver Info

        /// <summary>
        /// Constructor with all properties
        /// </summary>
        /// <param name="mhDevIn">Output of the call to SetupDiGetClassDevs()</param>
        /// <param name="mDevInfoData">SP_DEVINFO_DATA</param>
        public PnPDevice(IntPtr mhDevIn, Win32Wrapper.SP_DEVINFO_DATA mDevInfoData)
        {
            //Set Device Instance
            DevInst = (int)mDevInfoData.DevInst;

            //Get Device Properties
            GetDeviceInterfaceProperties(mhDevIn, mDevInfoData);

            //Check Device Child for PnP Device, add for the device if so (Leaf known as optional populated with child available)
            EnumChildDevices(DevInst, _ParentDeviceID);
        }

        /// <summary>
        /// Constructor with only tarted Class and all properties
        /// </summary>
        /// <param name="mhDevIn">Output of the call to SetupDiGetClassDevs()</param>
        /// <param name="mDevInfoData">SP_DEVINFO_DATA</param>
        /// <param name="sDevClass">Required class</param>
        /// <param name="bAdd">Adding or not for the target DevInst</param>
        public PnPDevice(IntPtr mhDevIn, Win32Wrapper.SP_DEVINFO_DATA mDevInfoData, string sDevClass, ref bool bAdd)
        {
            // The class is read before any other property so that a device of another class costs
            // one registry query and nothing more.
            DevInst = (int)mDevInfoData.DevInst;

            //Get Device Class by using SPDRP_CLASS
            _DeviceClass = GetDevicePropertyString(mhDevIn, ref mDevInfoData, Win32Wrapper.SPDRP.SPDRP_CLASS);

            // This is an exact, case-sensitive match, so "usb" does not match "USB"; on a mismatch
            // bAdd keeps the caller's value and the object is left mostly empty.
            if (_DeviceClass == sDevClass)
            {
                //Get Device Properties
                GetDeviceInterfaceProperties(mhDevIn, mDevInfoData);

                //Check Device Child for PnP Device, add for the device if so
                EnumChildDevices(DevInst, _ParentDeviceID);

                // Set only on a match; the caller relies on it being false beforehand to drop
                // objects that were built but did not match.
                bAdd = true;
            }
        }

        /// <summary>
        /// Constructor with optional child devices search and driver data
        /// </summary>
        /// <param name="mhDevIn">Output of the call to SetupDiGetClassDevs()</param>
        /// <param name="mDevInfoData">SP_DEVINFO_DATA</param>
        /// <param name="bFindChilds">true includes child devices list on creation, false excludes child devices</param>
        /// <param name="DriverInfoHandler">DriverInfoHandler class object</param> 
        public PnPDevice(IntPtr mhDevIn, Win32Wrapper.SP_DEVINFO_DATA mDevInfoData, bool bFindChilds, DeviceRegistry DriverInfoHandler)
        {
            // The driver data is read from the same device info set as the properties, so the
            // handle must still be open when this constructor runs.
            DevInst = (int)mDevInfoData.DevInst;

            //Get Device Properties : Capabilities SPDRP_CAPABILITIES is another flag to identify removable
            GetDeviceInterfaceProperties(mhDevIn, mDevInfoData);

            //Getting the driver Info via class contructor
            if (DriverInfoHandler != null)
            {
                // Left at its default when no handler is passed, which happens when
                // CON_GET_DRIVER_DATA is not requested.
                _DeviceDriverInfo = DriverInfoHandler.GetDriverData(mhDevIn, ref mDevInfoData);
            }

            if (bFindChilds)
            {
                // The child walk is recursive over the whole subtree below this device, so
                // skipping it saves the most time when all devices are listed.
                EnumChildDevices(DevInst, _ParentDeviceID);
            }
        }

		/// <summary>
		/// This constructor is used by child device search
		/// </summary>
		/// <param name="pDevInst">instance of the device</param>
		/// <param name="sParentID">Parent ID as string</param>
		public PnPDevice(int pDevInst, string sParentID)
        {
            // This is used for children reached through CM_Get_Child or CM_Get_Sibling, which have
            // no SP_DEVINFO_DATA, so their properties come from the CM_ API instead of SetupDi.
            DevInst = pDevInst;
            // Every descendant keeps the ID passed in by the top-level device rather than its own
            // direct parent, so the whole subtree shares the root's parent ID.
            _ParentDeviceID = sParentID;

            //Get Device Properties
            CM_ReadDeviceProperties(pDevInst);

            //Recursively check for child
            EnumChildDevices(DevInst, _ParentDeviceID);
        }

        #region Properties
        /// <summary>
        /// Falls back to the device description when there is no friendly name; both are empty
        /// strings, never null, when the read fails.
        /// </summary>
        public string DeviceName
        {
            get
            {
                //Prefer FriendlyName if available to DeviceDescription
                if (_FriendlyName != string.Empty)
                {
                    return _FriendlyName;
                }
                return _DeviceDesc;
            }
        }

        public string FriendlyName
        {
            get
            {
                return _FriendlyName;
            }
        }

        public string DeviceDescription
        {
            get
            {
                return _DeviceDesc;
            }
        }

        public string HardwareID
        {
            get
            {
                return _HardwareID;
            }
        }

        public string DeviceInstancePath
        {
            get
            {
                //SetupDiGetDeviceInstanceId()
                return _DeviceInstancePath;
            }
        }

        public string Manufacturer
        {
            get
            {
                return _Manufacturer;
            }
        }

        public string DeviceClass
        {
            get
            {
                return _DeviceClass;
            }
        }

        public string DeviceClassGuid
        {
            get
            {
                return _DeviceClassGuid;
            }
        }

        public string DeviceDriverKey
        {
            get
            {
                return _DeviceDriverKey;
            }
        }

        public string DevicePhysicalObjName
        {
            get
            {
                return _DevicePhysicalObjectName;
            }
        }

        public string ServiceName
        {
            get
            {
                return _DeviceServiceName;
            }
        }

        public string EnumeratorName
        {
            get
            {
                return _EnumeratorName;
            }
        }

        public string LocationInformation
        {
            get
            {
                return _LocationInformation;
            }
        }

        public string ParentDeviceID
        {
            get
            {
                return _ParentDeviceID;
            }
        }

        /// <summary>
        /// This is null when there are no children or the child search was skipped, not an empty
        /// list.
        /// </summary>
        public List<PnPDevice> ChildernDevices
        {
            get
            {
                return _ChildDevice;
            }
        }
        #endregion

        /// <summary>
        /// The sParentID argument is passed down unchanged to every child and grandchild; it is not
        /// this device's own ID.
        /// </summary>
        private void EnumChildDevices(int DevInst, string sParentID)
        {
            // The child and sibling handles are collected first and turned into PnPDevice objects
            // afterwards, so the Configuration Manager walk finishes before any recursion starts.
            int DevInstChild = 0;
            List<int> _LstChildDevInst = new List<int>();

            //get the first child, return CONFIGRET as enum there is the posibilities dedicated devices don't have any child devices
            Win32Wrapper.CONFIGRET ret = Win32Wrapper.CM_Get_Child(ref DevInstChild, DevInst, 0);

			//无论Child是不是可移动设备，只要有Child就继续寻找其兄弟，因为不排除存在这种情况，在可移动外壳里，有一个PNP设备和另一个兄弟PNP设备并存，
			//若是不获取其兄弟设备，则会漏剔除正常的那个PNP设备。【设备量太大的话，可去掉此部分，但是可能会漏剔除】
			//另外，对于可移动的外壳，也可能更外层还有一层父级，所以传入sParentID参数，也可能会漏剔除，需做修改。【设备量太大的话，可去掉此部分，但是可能会漏剔除】
			//===========考虑到应用场景是测试场景，而且独立电脑上插入的USB设备不会太多，因此只要能用留下来，不建议做删除动作======
			if (ret == Win32Wrapper.CONFIGRET.CR_SUCCESS && DevInstChild != 0)
            {
                // The first child is added before the sibling loop because CM_Get_Sibling only
                // returns the nodes that follow the one passed in.
                _LstChildDevInst.Add(DevInstChild);

                //Getting all siblings for the found child if any, return CONFIGRET as enum there is the posibilities dedicated devices don't have any siblings
                do
                {
                    // The same variable is both input and output, so each call moves one step
                    // along the sibling chain, and the loop ends on the first failure or zero
                    // handle.
                    ret = Win32Wrapper.CM_Get_Sibling(ref DevInstChild, DevInstChild, 0);
                    if (ret == Win32Wrapper.CONFIGRET.CR_SUCCESS && DevInstChild != 0)
                    {
                        _LstChildDevInst.Add(DevInstChild);
                    }
                    else
                    {
                        break;
                    }
                }
                while (true);

                //check if there is a sibling
                if (_LstChildDevInst.Count > 0)
                {
                    // This list is created only when at least one child exists.
                    _ChildDevice = new List<PnPDevice>();

                    //Getting the properties now
                    foreach (int DevInstance in _LstChildDevInst)
                    {
                        // Each child recurses through its own constructor, so the depth of the
                        // recursion follows the depth of the device tree.
                        _ChildDevice.Add(new PnPDevice(DevInstance, sParentID));
                    }
                }
            }
        }


        /// <summary>
        /// Determines if a device is removable or not using Windows setupapi
        /// </summary>
        /// <returns></returns>
        public static Dictionary<string, int> EnumerateDevicesRemovalPolicy()
        {
            // The key is the description joined directly to the hardware ID with no separator. For
            // example, "USB Mass Storage" plus "USB\VID_1" gives "USB Mass StorageUSB\VID_1". The
            // value is the removal policy, 2 or 3.
            Dictionary<string, int> DevicesMap = new Dictionary<string, int>();
            IntPtr DeviceInfoSet = System.IntPtr.Zero;

            Guid _GUID = Guid.Empty;
            //Get the set of stated disk devices with details
            DeviceInfoSet = Win32Wrapper.SetupDiGetClassDevs(ref _GUID, System.IntPtr.Zero, System.IntPtr.Zero, ((uint)(Win32Wrapper.DIGCF_ALLCLASSES | Win32Wrapper.DIGCF_PRESENT)));

            //Create device info to hold fetched device information
            Win32Wrapper.SP_DEVINFO_DATA DeviceInfoData = new Win32Wrapper.SP_DEVINFO_DATA();
            // cbSize must be set before the first SetupDiEnumDeviceInfo call, or the enumeration
            // fails.
            DeviceInfoData.cbSize = (UInt32)Marshal.SizeOf(DeviceInfoData);

            // This holds the numeric removal policy as decimal text, as returned by
            // GetDevicePropertyStringS, and is empty when the property cannot be read.
            String _Removalpolicychr = string.Empty;  //2 means removable, 3 means generic removable, 1 and 0 means non-removable
            String DeviceDescription = string.Empty;
            String _HardwareID = string.Empty;

            //Iterate through each returned value (this is acheived by looping until false if return value)
            for (UInt32 index = 0; Win32Wrapper.SetupDiEnumDeviceInfo(DeviceInfoSet, index, ref DeviceInfoData); index++)
            {
                // An error reading one device is logged and the loop moves on, so one bad node
                // does not end the whole enumeration.
                try
                {
                    DeviceDescription = GetDevicePropertyStringS(DeviceInfoSet, ref DeviceInfoData,
                        Win32Wrapper.SPDRP.SPDRP_DEVICEDESC);

                    _HardwareID = GetDevicePropertyStringS(DeviceInfoSet, ref DeviceInfoData,
                        Win32Wrapper.SPDRP.SPDRP_HARDWAREID);

                    _Removalpolicychr = GetDevicePropertyStringS(DeviceInfoSet, ref DeviceInfoData,
                        Win32Wrapper.SPDRP.SPDRP_REMOVAL_POLICY);

                    // Devices with exactly this description are left out; the comparison is
                    // case-sensitive and matches that exact text only.
                    if (DeviceDescription != "Generic software device")
                    {
                        // Only policies 2 and 3 are kept; 1, 0 and unreadable values are dropped.
                        if (_Removalpolicychr == "3" || _Removalpolicychr == "2")
                        {
                            // When two devices share both description and hardware ID, only the
                            // first is kept and the second is only logged.
                            if (!DevicesMap.ContainsKey(DeviceDescription + _HardwareID))
                            {
                                DevicesMap.Add(DeviceDescription + _HardwareID, Convert.ToInt32(_Removalpolicychr));
                            }
                            else
                            {
                                LogDebug.Log.i("[EnumerateDevicesRemovalPolicy] Duplicate added: " + DeviceDescription + _HardwareID);
                            }
                        }
                    }
                }
                catch (Exception exc)
                {
                    LogDebug.Log.e("[EnumerateDevicesRemovalPolicy] exception: " + exc.Message);
                }

            }

            // The device info set is released after the loop ends, including when some devices
            // threw during the loop.
            Win32Wrapper.SetupDiDestroyDeviceInfoList(DeviceInfoSet);

            return DevicesMap;
        }

        /// <summary>
        /// This is the static form of GetDevicePropertyString. It decodes REMOVAL_POLICY and
        /// CAPABILITIES as DWORDs and reads every other property as a string. It returns empty when
        /// the property is missing or either call fails.
        /// </summary>
        private static string GetDevicePropertyStringS(IntPtr hDevIn, ref Win32Wrapper.SP_DEVINFO_DATA mDevInfoData, Win32Wrapper.SPDRP mPropertyCode)
        {
			string sPropertyValue = string.Empty;
			UInt32 PropRegDataType = 0;
			UInt32 PropBufSize = 0;

			// This first call passes no buffer, so only the required size is returned in
			// PropBufSize.
			Win32Wrapper.SetupDiGetDeviceRegistryProperty(hDevIn, ref mDevInfoData, (UInt32)mPropertyCode, ref PropRegDataType, IntPtr.Zero, 0, ref (PropBufSize));

			// Any error other than ERROR_INSUFFICIENT_BUFFER, for example a property the device
			// does not have, leaves the result empty.
			if (Marshal.GetLastWin32Error() == (long)Win32Wrapper.Eerror.ERROR_INSUFFICIENT_BUFFER)
			{
				// The Prop size is returned in mBufLenght, now allocate memory for the buffer
				IntPtr buffer = Marshal.AllocHGlobal((int)PropBufSize);
				// Send the next call with a valid pointer
				if (Win32Wrapper.SetupDiGetDeviceRegistryProperty(hDevIn, ref mDevInfoData, (UInt32)mPropertyCode, ref PropRegDataType, buffer, PropBufSize, ref (PropBufSize)))
				{
					if (mPropertyCode == Win32Wrapper.SPDRP.SPDRP_REMOVAL_POLICY)
					{
						// The removal policy is a DWORD, so it is read as an integer and turned
						// into decimal text, for example 2 becomes "2".
						sPropertyValue = Marshal.ReadInt32(buffer).ToString();
						
					}
					else if (mPropertyCode == Win32Wrapper.SPDRP.SPDRP_CAPABILITIES)
					{
						Int32 capabilitiesValue = Marshal.ReadInt32(buffer);
						// Only the removable capability bit is tested. For example, if the
						// capabilities value has that bit set, the result is "Removable".
						int results = capabilitiesValue & Win32Wrapper.CM_DEVCAP_REMOVABLE;

						if (results != 0)
						{
							sPropertyValue = "Removable";  
						}
						else
						{
							sPropertyValue = "Not Removable";
						}

					}
					else
					{
						// For a multi-string property such as the hardware ID, this reads only the
						// first entry, up to the first null.
						sPropertyValue = Marshal.PtrToStringAuto(buffer);
					}
				}
				// The buffer is freed whether or not the second call succeeded.
				Marshal.FreeHGlobal(buffer);
			}
			return sPropertyValue;
		}
            

        /// <summary>
        /// This will read the device properties from SetupDiGetDeviceRegistryProperty()
        /// </summary>
        /// <param name="hDevIn">handle input</param>
        /// <param name="mDevInfoData">SP_DEVINFO_DATA - mDevInterfaceData</param>
        private void GetDeviceInterfaceProperties(IntPtr hDevIn, Win32Wrapper.SP_DEVINFO_DATA mDevInfoData)
        {
            _FriendlyName = GetDevicePropertyString(hDevIn, ref mDevInfoData, Win32Wrapper.SPDRP.SPDRP_FRIENDLYNAME);
            _DeviceDesc = GetDevicePropertyString(hDevIn, ref mDevInfoData, Win32Wrapper.SPDRP.SPDRP_DEVICEDESC);
            _HardwareID = GetDevicePropertyString(hDevIn, ref mDevInfoData, Win32Wrapper.SPDRP.SPDRP_HARDWAREID);
            _Manufacturer = GetDevicePropertyString(hDevIn, ref mDevInfoData, Win32Wrapper.SPDRP.SPDRP_MFG);
            // The class-filter constructor has already read the class, so it is not queried a
            // second time here.
            if (_DeviceClass == string.Empty)
            {
                _DeviceClass = GetDevicePropertyString(hDevIn, ref mDevInfoData, Win32Wrapper.SPDRP.SPDRP_CLASS);
            }
            _DeviceClassGuid = GetDevicePropertyString(hDevIn, ref mDevInfoData, Win32Wrapper.SPDRP.SPDRP_CLASSGUID);
            _DeviceDriverKey = GetDevicePropertyString(hDevIn, ref mDevInfoData, Win32Wrapper.SPDRP.SPDRP_DRIVER);
            _DevicePhysicalObjectName = GetDevicePropertyString(hDevIn, ref mDevInfoData, Win32Wrapper.SPDRP.SPDRP_PHYSICAL_DEVICE_OBJECT_NAME);
            _DeviceServiceName = GetDevicePropertyString(hDevIn, ref mDevInfoData, Win32Wrapper.SPDRP.SPDRP_SERVICE);
            _EnumeratorName = GetDevicePropertyString(hDevIn, ref mDevInfoData, Win32Wrapper.SPDRP.SPDRP_ENUMERATOR_NAME);
            _LocationInformation = GetDevicePropertyString(hDevIn, ref mDevInfoData, Win32Wrapper.SPDRP.SPDRP_LOCATION_INFORMATION);

            // The instance path and parent ID come from separate APIs, not from
            // SetupDiGetDeviceRegistryProperty.
            _DeviceInstancePath = GetDeviceInstancePath(hDevIn, ref mDevInfoData);
            // This reads the direct parent. It is the value then passed to EnumChildDevices and
            // stamped on every descendant.
            _ParentDeviceID = GetParentDeviceID(DevInst);
        }

        /// <summary>
        /// This uses the same two-call pattern as GetDevicePropertyStringS, but decodes every
        /// property as a string. A DWORD property read this way gives meaningless text.
        /// </summary>
        private string GetDevicePropertyString(IntPtr hDevIn, ref Win32Wrapper.SP_DEVINFO_DATA mDevInfoData, Win32Wrapper.SPDRP mPropertyCode)
        {
			string sPropertyValue = string.Empty;
			UInt32 PropRegDataType = 0;
			UInt32 PropBufSize = 0;

			Win32Wrapper.SetupDiGetDeviceRegistryProperty(hDevIn, ref mDevInfoData, (UInt32)mPropertyCode, ref PropRegDataType, IntPtr.Zero, 0, ref (PropBufSize));

			if (Marshal.GetLastWin32Error() == (long)Win32Wrapper.Eerror.ERROR_INSUFFICIENT_BUFFER)
			{
				// The Prop size is returned in mBufLenght, now allocate memory for the buffer
				IntPtr buffer = Marshal.AllocHGlobal((int)PropBufSize);
				// Send the next call with a valid pointer
				if (Win32Wrapper.SetupDiGetDeviceRegistryProperty(hDevIn, ref mDevInfoData, (UInt32)mPropertyCode, ref PropRegDataType, buffer, PropBufSize, ref (PropBufSize)))
				{
					// Only the first string of a multi-string property is kept.
					sPropertyValue = Marshal.PtrToStringAuto(buffer);
				}
				Marshal.FreeHGlobal(buffer);
			}
			return sPropertyValue;
		}

        private string GetDeviceInstancePath(IntPtr hDevIn, ref Win32Wrapper.SP_DEVINFO_DATA mDevInfoData)
        {
            string sDevicePath = string.Empty;
            // A fixed capacity of 256 characters is used. A longer instance ID makes the call fail
            // and leaves the path empty.
            StringBuilder buffer = new StringBuilder(256);
            if (Win32Wrapper.SetupDiGetDeviceInstanceId(hDevIn, ref mDevInfoData, buffer, buffer.Capacity, IntPtr.Zero))
            {
                sDevicePath = buffer.ToString();
            }
            return sDevicePath;
        }

        private string GetParentDeviceID(int DevInst)
        {
            string sParentId = string.Empty;

            int DevInstParent = 0;
            //get the Parent ID, return CONFIGRET as enum there is the posibilities dedicated devices don't have any Parent
            Win32Wrapper.CONFIGRET ret = Win32Wrapper.CM_Get_Parent(ref DevInstParent, DevInst, 0);
            // A root node has no parent, so its parent ID stays empty.
            if (ret == Win32Wrapper.CONFIGRET.CR_SUCCESS && DevInstParent != 0)
            {
                sParentId = GetDeviceId(DevInstParent);
            }

            return sParentId;

        }

        /// <summary>
        /// This will read the device properties via CM_Get_DevNode_Registry_PropertyA()
        /// constructor for child devices uses this to retrieve the device properties
        /// </summary>
        /// <param name="DevInst">DevInst</param>
        private void CM_ReadDeviceProperties(int DevInst)
        {
            //Set all properties
            _FriendlyName = CM_ReadDevicePropertyString(DevInst, Win32Wrapper.CM_CDRP.CM_DRP_FRIENDLYNAME);
            // Each property is read one at a time, so a property that is missing gives an empty
            // string and does not stop the others.
            _DeviceDesc = CM_ReadDevicePropertyString(DevInst, Win32Wrapper.CM_CDRP.CM_DRP_DEVICEDESC);
            _HardwareID = CM_ReadDevicePropertyString(DevInst, Win32Wrapper.CM_CDRP.CM_DRP_HARDWAREID);
            _Manufacturer = CM_ReadDevicePropertyString(DevInst, Win32Wrapper.CM_CDRP.CM_DRP_MFG);
            _DeviceClass = CM_ReadDevicePropertyString(DevInst, Win32Wrapper.CM_CDRP.CM_DRP_CLASS);
            _DeviceClassGuid = CM_ReadDevicePropertyString(DevInst, Win32Wrapper.CM_CDRP.CM_DRP_CLASSGUID);
            _DeviceDriverKey = CM_ReadDevicePropertyString(DevInst, Win32Wrapper.CM_CDRP.CM_DRP_DRIVER);
            _DevicePhysicalObjectName = CM_ReadDevicePropertyString(DevInst, Win32Wrapper.CM_CDRP.CM_DRP_PHYSICAL_DEVICE_OBJECT_NAME);
            _DeviceServiceName = CM_ReadDevicePropertyString(DevInst, Win32Wrapper.CM_CDRP.CM_DRP_SERVICE);
            _EnumeratorName = CM_ReadDevicePropertyString(DevInst, Win32Wrapper.CM_CDRP.CM_DRP_ENUMERATOR_NAME);
            _LocationInformation = CM_ReadDevicePropertyString(DevInst, Win32Wrapper.CM_CDRP.CM_DRP_LOCATION_INFORMATION);

            // For child devices the instance path is the Configuration Manager device ID.
            _DeviceInstancePath = GetDeviceId(DevInst);
        }

        private string GetDeviceId(int devInst)
        {
            string sDevicePath = string.Empty;
            UInt32 sBuffLength = 0;

            // This returns the length in characters, not counting the terminating null.
            UInt32 ret = Win32Wrapper.CM_Get_Device_ID_Size(out sBuffLength, (uint)devInst, 0);
            if (ret == 0)
            {
                //Allocate memory and initialize a null-terminated string buffer and retreive the buffer
                sDevicePath = new string('\0', (int)sBuffLength);
                // A string is written into in place by the native call, so this depends on the
                // wrapper's marshalling. The result may lack room for the final character, since
                // the buffer size does not include the terminator.
                Win32Wrapper.CM_Get_Device_ID((uint)devInst, sDevicePath, sBuffLength, 0);
            }
            return sDevicePath;
        }

        /// <summary>
        /// This will return value of the given code 
        /// constructor for child devices uses this to retrieve the device properties
        /// </summary>
        /// <param name="DevInst">DevInst</param>
        /// <param name="CM_PropertyName">CM_Get_DevNode_Registry_PropertyA() Property Code</param>
        private string CM_ReadDevicePropertyString(int DevInst, Win32Wrapper.CM_CDRP CM_PropertyName)
        {
            StringBuilder _DeviceProperty;

            // The first call passes a zero length, so only the required size comes back in
            // ulLength.
            int ulTransferLength = 0;           //placeholder buffer for the first call
            int hDeviceRegistryProperty = 0;
            int ulLength = 0;                   //buffer size

            ulLength = 0;                       //First call with a zero buffer size to get the required buffer size in ulLength
            int kProperty = (int)CM_PropertyName;
            Win32Wrapper.CM_Get_DevNode_Registry_Property(DevInst, kProperty, ref hDeviceRegistryProperty, ref ulTransferLength, ref ulLength, 0);
            // The StringBuilder is sized from the length returned by the first call; if that call
            // failed, ulLength stays 0 and the result is empty.
            _DeviceProperty = new StringBuilder(ulLength);
            Win32Wrapper.CM_Get_DevNode_Registry_Property(DevInst, kProperty, ref hDeviceRegistryProperty, _DeviceProperty, ref ulLength, 0);

            return _DeviceProperty.ToString();
        }

        /// <summary>
        /// This used by diagnosis_agent_live/USB Device/...class
        /// to only get the removable usb storage device
        /// </summary>
        /// <param name="instance">instance</param>
        ///<returns>Return true if the device is found and not removable</returns>
        public static bool SDCheck(String instance)
        {
            IntPtr DeviceInfoSet = System.IntPtr.Zero;
            Win32Wrapper.SP_DEVINFO_DATA devInfoData = new Win32Wrapper.SP_DEVINFO_DATA();

            Guid _GUID = Guid.Empty;
            //Get the set of stated disk devices with details
            DeviceInfoSet = Win32Wrapper.SetupDiGetClassDevs(ref _GUID, System.IntPtr.Zero, System.IntPtr.Zero, (UInt32)(Win32Wrapper.DIGCF_ALLCLASSES | Win32Wrapper.DIGCF_PRESENT));
            devInfoData.cbSize = (UInt32)Marshal.SizeOf(devInfoData);

            string instanceId = string.Empty;

            int memberIndex = 0;

            Boolean flag = false;
            // This is a linear scan over every present device, ending at the first instance ID
            // that matches.
            while (Win32Wrapper.SetupDiEnumDeviceInfo(DeviceInfoSet, (UInt32)memberIndex, ref devInfoData))
            {
                instanceId = string.Empty;

                StringBuilder buffer = new StringBuilder(256);
                // The comparison with the device instance ID is exact and case-sensitive.
                if (Win32Wrapper.SetupDiGetDeviceInstanceId(DeviceInfoSet, ref devInfoData, buffer, buffer.Capacity, IntPtr.Zero))
                {
                    instanceId = buffer.ToString();
                }
                if (instanceId.Equals(instance))
                {
                    if (GetDevicePropertyStringS(DeviceInfoSet, ref devInfoData, Win32Wrapper.SPDRP.SPDRP_CAPABILITIES).Equals("Removable"))
                    {
                        // A device that is found and marked removable returns false.
                        flag = false;  //removable device is a storage device
                    }
                    else
                    {
                        // A device that is found and has no removable capability returns true.
                        flag = true;   //non removable device is a disk device
                    }
                    break;
                }

                memberIndex++;
            }

            Win32Wrapper.SetupDiDestroyDeviceInfoList(DeviceInfoSet);
            // This returns false both when the device is removable and when no device has that
            // instance ID, so the two cases cannot be told apart.
            return flag;
        }
    }
}
