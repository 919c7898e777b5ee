/*
 * Plain data that carries test choices between the UI and the engine: a SelectDevice holds its
 * DeviceTestItem list, and each item may hold CustomizeSetting objects. Constructors store what
 * they are given; nothing checks a value against its declared type or range.
 */
using System.Collections.Generic;

namespace ADCommonType
{
    /// <summary>The test lists the engine runs.</summary>
    public enum TestType
    {
        Single,
        QS,
        SS,
        SN,
        SE,
        CS
    }

    public enum TestExcuteResult
    {
        NONE,
        PASS,
        FAIL,
        CANCEL,
        NOT_SUPPORT
    }

    /// <summary>
    /// A setting of a test item: a choice among m_SettingList (its value is the index of the
    /// choice) or a number.
    /// </summary>
    public class CustomizeSetting
    {
        /// <summary>
        /// Names the kind m_Value is meant to hold; GetParameterValue returns it as object, so
        /// using it needs a cast.
        /// </summary>
        public enum Type
        {
            STRING,
            INT,
            LONG
        }

        public string m_Description;
        public List<string> m_SettingList;
        public Type m_ParameterType;
        private object m_Value;

        public CustomizeSetting(string description, Type parameterType, List<string> settingList, object value)
        {
            m_Description = description;
            m_ParameterType = parameterType;
            m_SettingList = settingList;
            m_Value = value;
        }

        /// <summary>
        /// The copy gets a new m_SettingList with the same strings, so adding or removing choices
        /// on it leaves the original alone; m_Value is assigned as it is.
        /// </summary>
        public CustomizeSetting(CustomizeSetting other)
            : this(other.m_Description, other.m_ParameterType, other.m_SettingList == null ? null : new List<string>(other.m_SettingList), other.m_Value)
        {
        }

        public object GetParameterValue()
        {
            return m_Value;
        }

        /// <summary>
        /// There is no check that the value matches m_ParameterType or, for a choice, lies within
        /// m_SettingList.
        /// </summary>
        public void SetParameterValue(object value)
        {
            m_Value = value;
        }
    }

    /// <summary>A test item of a device as the UI lists it, with what the user chose for it.</summary>
    public class DeviceTestItem
    {
        public string m_OptionName;
        public string m_FunctionType;
        public bool m_SelectStatus;
        public bool m_IsSupportParallel;
        public TestExcuteResult m_TestResult;
        public bool m_IsSupport;
        /// <summary>
        /// Neither constructor sets m_PeriodSec or m_CycleCount; they stay 0 until assigned.
        /// </summary>
        public int m_PeriodSec;
        public int m_CycleCount;
        public List<CustomizeSetting> CustomizeSettingList;

        /// <summary>
        /// Same as the full constructor, with m_IsSupportParallel false.
        /// </summary>
        public DeviceTestItem(string optionName, string functionType, bool selectStatus, TestExcuteResult testResult, bool isSupport, List<CustomizeSetting> customizeSettingList)
            : this(optionName, functionType, selectStatus, false, testResult, isSupport, customizeSettingList)
        {
        }

        public DeviceTestItem(string optionName, string functionType, bool selectStatus, bool isSupportParallel, TestExcuteResult testResult, bool isSupport, List<CustomizeSetting> customizeSettingList)
        {
            m_OptionName = optionName;
            m_FunctionType = functionType;
            m_SelectStatus = selectStatus;
            m_IsSupportParallel = isSupportParallel;
            m_TestResult = testResult;
            m_IsSupport = isSupport;
            // The list is stored as given, not copied, and may be null.
            CustomizeSettingList = customizeSettingList;
        }
    }

    /// <summary>A device and its test items as the UI lists them.</summary>
    public class SelectDevice
    {
        public List<DeviceTestItem> m_TestItemList;
        public string m_DeviceTypeForMulitDevice;
        public string m_DeviceName;
        public string m_ModuleType;

        public SelectDevice(List<DeviceTestItem> testItemList, string deviceTypeForMulitDevice, string deviceName, string moduleType)
        {
            // Stored as given, so the caller and this device share one list.
            m_TestItemList = testItemList;
            m_DeviceTypeForMulitDevice = deviceTypeForMulitDevice;
            m_DeviceName = deviceName;
            m_ModuleType = moduleType;
        }
    }
}
