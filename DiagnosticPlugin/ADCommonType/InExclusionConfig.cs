using System.Collections.Generic;

namespace ADCommonType
{
    /// <summary>System inventory that include/exclude rules test; a rule key is a member name.</summary>
    public enum SystemInfoKey
    {
        Brand,
        Model,
        SerialNumber,
        OS,
        CPU,
        Memory,
        BIOSVersion
    }

    /// <summary>One inventory value of a device; rule values match it SQL-LIKE (%, _).</summary>
    public class DeviceInfo
    {
        public string m_key;
        public string m_value;
    }

    /// <summary>How long a device's tests take.</summary>
    public class ExecutionTime
    {
    }

    /// <summary>A key=value term of a rule.</summary>
    public class InExProperty
    {
        public string m_Key;
        public string m_Value;
    }

    /// <summary>One alternative of a rule: all its terms must hold, then its nested rule decides.</summary>
    public class LogicInExProperty
    {
        public List<InExProperty> m_ANDInExPropertyList = new List<InExProperty>();
        public InExclusion m_InExclusion = new InExclusion();
    }

    /// <summary>An Include or Exclude rule: any one of its alternatives matching.</summary>
    public class InExclusion
    {
        public bool m_IsInclude;
        public List<LogicInExProperty> m_ORInExclusionList = new List<LogicInExProperty>();
    }

    /// <summary>The rules of one device type, from InExclusionConfig.xml.</summary>
    public class InExclusionConfig
    {
        public string m_DeviceType;
        public List<BasicTestItem> m_BasicTestItemList = new List<BasicTestItem>();
        public List<DeviceCheck> m_DeviceCheckList = new List<DeviceCheck>();
    }

    /// <summary>Whether a test item is offered on a machine.</summary>
    public class BasicTestItem
    {
        public string m_TestItemName;
        public InExclusion m_InExclusion = new InExclusion();
    }

    /// <summary>Inventory a device must have for the listed test items, else the fail message.</summary>
    public class DeviceCheck
    {
        public string m_CheckName;
        public string m_FailMessage;
        public List<Inventory> m_InventoryList = new List<Inventory>();
        public List<string> m_TestItem = new List<string>();
        public InExclusion m_InExclusion = new InExclusion();
    }

    public class Inventory
    {
        public string m_Key;
        public string m_Value;
    }
}
