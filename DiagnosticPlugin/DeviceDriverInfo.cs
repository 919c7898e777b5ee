/*
 * Builds a one-time snapshot of Plug and Play device driver details, grouped by device class. The
 * constructor first fixes thirteen classes of interest. It then enumerates all PnP devices with
 * driver data in one PnPDeviceHandler call. Each device whose class name matches one of the
 * thirteen is filed into that class's list as a read-only WmiPnPSignedDriver record.
 * GetOneDeviceClassData reads those lists; nothing refreshes them after construction, so seeing
 * device changes takes a new instance.
 */
using System;
using System.Collections.Generic;

namespace DiagnosticPlugin
{
    /// <summary>
    /// Read-only record of one device's driver details; every value is set once in the constructor.
    /// </summary>
    public class WmiPnPSignedDriver
    {
        private DeviceClass _DeviceClassType = DeviceClass.UNKNOWN;

        private string _DeviceName = String.Empty;
        private string _FriendlyName = String.Empty;
        private string _DriverVersion = String.Empty;
        private string _DeviceID = String.Empty;
        private string _DriverDate = String.Empty;
        private string _Manufacturer = String.Empty;
        private string _ParentDeviceId = String.Empty;

        /// <summary>
        /// The parameters put sManufacturer before sDriverDate, unlike the field order; the call in
        /// ClassifyPnPDevices passes them in that same order.
        /// </summary>
        public WmiPnPSignedDriver(DeviceClass DevClassType, string sDeviceName, string sFriendName, string sDriverVersion, string sDeviceID, string sManufacturer, string sDriverDate, string sParentDevID)
        {
            _DeviceClassType = DevClassType;

            _DeviceName = sDeviceName;
            _FriendlyName = sFriendName;
            _DriverVersion = sDriverVersion;
            _DeviceID = sDeviceID;
            _Manufacturer = sManufacturer;
            _DriverDate = sDriverDate;

            _ParentDeviceId = sParentDevID;
        }


        public DeviceClass DeviceClassType
        {
            get
            {
                return _DeviceClassType;
            }
        }

        public string DeviceName
        {
            get
            {
                return _DeviceName;
            }
        }

        public string FriendlyName
        {
            get
            {
                return _FriendlyName;
            }
        }

        public string DriverVersion
        {
            get
            {
                return _DriverVersion;
            }
        }

        public string DeviceID
        {
            get
            {
                return _DeviceID;
            }
        }

        public string Manufacturer
        {
            get
            {
                return _Manufacturer;
            }
        }

        public string DriverDate
        {
            get
            {
                return _DriverDate;
            }
        }

        public string ParentDeviceID
        {
            get
            {
                return _ParentDeviceId;
            }
        }
    }




    public class DeviceDriverInfo
    {
        /// <summary>
        /// Each entry becomes one key in _DeviceClassDriverList, so the list must hold no
        /// duplicates or Dictionary.Add throws.
        /// </summary>
        private List<DeviceClass> _NeedGetDevClasses = new List<DeviceClass>();             // Save all need get device class

        private Dictionary<DeviceClass, List<WmiPnPSignedDriver>> _DeviceClassDriverList = new Dictionary<DeviceClass, List<WmiPnPSignedDriver>>();



        /// <summary>
        /// Order matters: the class list must be filled before classification creates one bucket
        /// per class.
        /// </summary>
        public DeviceDriverInfo()
        {
            SaveNeedGetPnPDevicesClass();
            GetAllDeviceDriversInfo();
        }



        void SaveNeedGetPnPDevicesClass()
        {
            _NeedGetDevClasses.Add(DeviceClass.DISKDRIVE);
            _NeedGetDevClasses.Add(DeviceClass.CDROM);
            _NeedGetDevClasses.Add(DeviceClass.USB);
            _NeedGetDevClasses.Add(DeviceClass.KEYBOARD);
            _NeedGetDevClasses.Add(DeviceClass.MONITOR);
            _NeedGetDevClasses.Add(DeviceClass.MOUSE);
            _NeedGetDevClasses.Add(DeviceClass.NET);
            _NeedGetDevClasses.Add(DeviceClass.HIDCLASS);
            _NeedGetDevClasses.Add(DeviceClass.MEDIA);
            _NeedGetDevClasses.Add(DeviceClass.DISPLAY);
            _NeedGetDevClasses.Add(DeviceClass.IMAGE);
            _NeedGetDevClasses.Add(DeviceClass.SYSTEM);
            _NeedGetDevClasses.Add(DeviceClass.SCSIADAPTER);
        }


        void GetAllDeviceDriversInfo()
        {
            PnPDeviceHandler _PnPDevHandler = new PnPDeviceHandler();
            List<PnPDevice> _AllPnPDevices = new List<PnPDevice>();
            // The three condition flags are OR-ed into one mask, so a single enumeration call
            // applies all of them.
            uint wCondition = PnPDeviceHandler.CON_ENUM_ALL_PNP_DEV | PnPDeviceHandler.CON_GET_DRIVER_DATA | PnPDeviceHandler.CON_NOT_FIND_CHILD_DEV;

            try
            {
                // On failure or exception only a log entry is written and no buckets exist, so
                // every lookup returns an empty list.
                if (_PnPDevHandler.EnumAllPnPDevicesWithCondition(ref _AllPnPDevices, wCondition))
                {
                    ClassifyPnPDevices(ref _AllPnPDevices);
                }
                else
                {
                    LogDebug.Log.e("[DeviceDriverInfo] GetAllDeviceDriversInfo(): Enum all PnP Devices failed !!");
                }
            }
            catch (Exception E)
            {
                LogDebug.Log.e("[DeviceDriverInfo] GetAllDeviceDriversInfo(): Exception => " + E.ToString());
            }
        }

        void ClassifyPnPDevices(ref List<PnPDevice> _AllPnPDevices)
        {
            // Returns before any bucket is created, so an empty enumeration also leaves the
            // dictionary empty.
            if (_AllPnPDevices.Count == 0)
            {
                return;
            }

            foreach (DeviceClass _Iter in _NeedGetDevClasses)
            {
                List<WmiPnPSignedDriver> _List = new List<WmiPnPSignedDriver>();
                _DeviceClassDriverList.Add(_Iter, _List);
            }

            foreach (PnPDevice _Iter in _AllPnPDevices)
            {
                try
                {
                    List<WmiPnPSignedDriver> _TarList = null;
                    DeviceClass _TarDevClass = DeviceClass.UNKNOWN;
                    foreach (KeyValuePair<DeviceClass, List<WmiPnPSignedDriver>> _Pair in _DeviceClassDriverList)
                    {
                        // The PnP class string is upper-cased and compared with the enum name. For
                        // example, "DiskDrive" becomes "DISKDRIVE" and matches
                        // DeviceClass.DISKDRIVE, while "Bluetooth" matches no key and the device
                        // is skipped. A null class string throws here and is caught below.
                        if (string.Compare(_Pair.Key.ToString(), _Iter.DeviceClass.ToUpperInvariant()) == 0)
                        {
                            _TarDevClass = _Pair.Key;
                            _TarList = _Pair.Value;
                            break;
                        }
                    }
                    if (_TarList == null)
                    {
                        continue;
                    }

                    //Hardware ID => No use in Diagnostic, don't save.
                    WmiPnPSignedDriver _DriverInfo = new WmiPnPSignedDriver(_TarDevClass, 
                                                                        _Iter.DeviceDescription, 
                                                                        _Iter.FriendlyName,
                                                                        _Iter._DeviceDriverInfo.sDriverVersion, 
                                                                        _Iter.DeviceInstancePath, 
                                                                        _Iter.Manufacturer, 
                                                                        _Iter._DeviceDriverInfo.sDriverDate,
                                                                        _Iter.ParentDeviceID);
                    // The stored record takes DeviceName from the device description and DeviceID
                    // from the instance path.
                    _TarList.Add(_DriverInfo);
                }
                catch (Exception E)
                {
                    // An exception for one device, such as one from a null driver info object, is
                    // logged and only that device is skipped.
                    LogDebug.Log.e("[DeviceDriverInfo] ClassifyPnPDevices(): Exception => " + E.ToString());
                }
            }
        }

        /// <summary>
        /// For a known class this returns the stored list itself, so changes a caller makes show up
        /// in later calls. An unknown or unfilled class gets a fresh empty list, never null.
        /// </summary>
        public List<WmiPnPSignedDriver> GetOneDeviceClassData(DeviceClass _tarDevClass)
        {
            List<WmiPnPSignedDriver> _Result;
            if (!_DeviceClassDriverList.TryGetValue(_tarDevClass, out _Result) || _Result == null)
            {
                _Result = new List<WmiPnPSignedDriver>();
            }
            return _Result;
        }
    }
}
