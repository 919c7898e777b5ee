/*
 * Describes one test a plugin offers for a Device: its name, function type, optional customize
 * setting and whether it may run in parallel. IsSupport runs under a lock shared by all instances.
 * It finds the test's entry for the device type in the external config and evaluates that entry's
 * include or exclude rule through the Device. It then asks the Device's IsTestSupport.
 */
using System;
using System.Collections.Generic;
using ADCommonType;

namespace DiagnosticPlugin
{
    /// <summary>
    /// All Plugin TestItem
    /// </summary>
    public class TestItemFromPlugin
    {
        private List<CustomizeSetting> m_CustomizeSettingList;
        private Device m_Device;
        private bool m_IsSupportParallel;

        /// <summary>
        /// Static, so every instance serializes config loading and checking through this one lock.
        /// </summary>
        static object _thisLock = new object();

        string m_TestItemName = String.Empty;
        string m_FunctionType = String.Empty;

        /// <summary>
        /// Constructor of TestItemFromPlugin
        /// </summary>
        public TestItemFromPlugin(Device device, string testName, string functionType, CustomizeSetting cSetting = null)
        {
            m_TestItemName = testName;
            m_FunctionType = functionType;
            // Without a setting the list stays null, so callers of CustomizeSettingList must
            // handle null.
            if (cSetting != null)
            {
                m_CustomizeSettingList = new List<CustomizeSetting>();
                m_CustomizeSettingList.Add(cSetting);
            }
            m_Device = device;
        }

        /// <summary>
        /// Chains to the other constructor; only this one sets parallel support, which otherwise
        /// stays false.
        /// </summary>
        public TestItemFromPlugin(Device device, string testName, string functionType, bool isParallel, CustomizeSetting cSetting = null)
            : this(device, testName, functionType, cSetting)
        {
            m_IsSupportParallel = isParallel;
        }


        public bool IsSupportParallel
        {
            get { return m_IsSupportParallel; }
        }

        public List<CustomizeSetting> CustomizeSettingList
        {
            get { return m_CustomizeSettingList; }
        }

        public string GetTestItemName()
        {
            return m_TestItemName;
        }

        public bool IsSupport(Dictionary<SystemInfoKey, string> basicSysInfo)
        {
            lock (_thisLock)
            {
                try
                {
                    LogDebug.Log.i("Tavin 1");
                    bool found = false;
                    // Starts true, so a test with no matching config entry is limited only by
                    // IsTestSupport.
                    bool bExist = true;
                    ExternalConfigParser ext = ExternalConfigParser.GetInstance();
                    ext.LoadConfig();
                    LogDebug.Log.i("Tavin 2 count:" + ext.m_InExclusionConfigList.Count);
                    foreach (var inExConfig in ext.m_InExclusionConfigList)
                    {
                        if (inExConfig.m_DeviceType == m_Device.m_Type)
                        {
                            foreach (var inExTestItem in inExConfig.m_BasicTestItemList)
                            {
                                if (inExTestItem.m_TestItemName == m_TestItemName)
                                {
                                    found = true;
                                    bExist = m_Device.InExCheckExist(inExTestItem.m_InExclusion, basicSysInfo);
                                    break;
                                }
                            }
                        }
                        // The search stops at the first config entry for this device type that
                        // lists the test name; later entries are not consulted.
                        if (found)
                        {
                            break;
                        }
                    }
                    LogDebug.Log.i("Tavin 3");
                    return bExist && m_Device.IsTestSupport(m_TestItemName);
                }
                catch (Exception e)
                {
                    LogDebug.Log.e("[TestItemFromPlugin] IsSupport()", e);
                    // Any exception, such as a config load failure, marks the test unsupported.
                    return false;
                }
            }
        }

        public string GetFunctionType()
        {
            return m_FunctionType;
        }
    }
}
