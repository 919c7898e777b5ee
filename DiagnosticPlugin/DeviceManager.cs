using System;
using System.Collections.Generic;
using System.Management;
using LogDebug;

namespace DiagnosticPlugin
{    
    public class DeviceManager
    {
        private static object m_lockobj = new Object();        
        public string m_Type = string.Empty;               
        public List<Device> m_DeviceList; //all device instance list
        public List<ADCommonType.SelectDevice> m_SSTestDeviceList;//all SS device item list(the item select default)
        public List<ADCommonType.SelectDevice> m_SNTestDeviceList;//all SN device item list(the item select default)
        public List<ADCommonType.SelectDevice> m_SETestDeviceList;//all SE device item list(the item select default)
        public List<ADCommonType.SelectDevice> m_QSTestDeviceList;//all QS device item list
        //use for UI to select device test item and test option
        //device test option in the list will update when UI select device test option.
        public List<ADCommonType.SelectDevice> m_UISelectDeviceList; 
        //the list will add or remove when begin test or cancel test
        public List<ADCommonType.SelectDevice> m_CurrentDeviceList;

        public bool m_IsCSParallel; //仅简化版新增那些项目，在关机关机测试时，并行显示关机&开机DiagResultDlg.
        public bool m_bIsSupportParallel; //指当次测试，比如cs测试关机&开机同时跑，则m_bIsSupportParallel表示该模块支持并行下的特殊动作 
        public bool m_IsACCMode = false; //for acc mode
        public bool m_IsWinPEOS = false; //for winpe mode

        //the basic system inventory
        public Dictionary<ADCommonType.SystemInfoKey, string> m_dBasicSysInfo = new Dictionary<ADCommonType.SystemInfoKey, string>();

        #region 测试事件
        public DiagnosticEvent.TestCancelledEventHandler m_TestCancelEvent = null;
        public DiagnosticEvent.TestResultEventHandler m_TestResultEvent = null;
        public DiagnosticEvent.TestProgressEventHandler m_TestProgressEvent = null;
        public DiagnosticEvent.TestAllDoneEventHandler m_TestAllDoneEvent = null;
        public DiagnosticEvent.InformationUpdateEventHandler m_InfoUpdateEvent = null;
        #endregion

        public const string FUNCTION_TEST = "FunctionTest";
        public const string STRESS_TEST = "StressTest";

        private static DeviceDriverInfo m_DeviceDriverData = null;
        private static object m_lockHwIDobj = new object();
        private static WmiDriverHardwareIDsList m_DriverHardwareIdData = null;

        public DeviceManager()
        {
            m_DeviceList = new List<Device>();
            m_UISelectDeviceList = new List<ADCommonType.SelectDevice>();
            m_CurrentDeviceList = new List<ADCommonType.SelectDevice>();
        }

        public virtual List<Device> GenerateDevices()
        {
            return null;
        }

        /// <summary>
        /// release device resource.
        /// </summary>
        public virtual void ReleaseDevices()
        {
 
        }

        /// <summary>
        /// run device test item list.
        /// If ModuleType is base module, device list include all selected item test.
        /// If ModuleType is extend module, device list parameter is null.
        /// </summary>
        /// <param name="deviceList">what test item need to test</param>
        /// <param name="isParallel">whether run parallel test item</param>
        public virtual void RunDeviceTestItem(List<ADCommonType.SelectDevice> deviceList, bool isParallel)
        {
 
        }

        /// <summary>
        /// cancel all device test item.
        /// </summary>
        public virtual void CancelAllTest()
        {
 
        }

        public virtual void CancelTest(string testItemName, string deviceName)
        {

        }

        public virtual void SetDictionary(Dictionary<string, bool> dict)
        {

        }

        public void TestFinish(string deviceType, List<ADCommonType.DeviceTestItem> list, bool result, ADCommonType.TestType type)
        {
            DiagnosticEvent.TestResultEventArgs eventArgs = new DiagnosticEvent.TestResultEventArgs(deviceType, list, type);
            // The result handler is called directly, so a handler must be assigned before any test
            // finishes, or this throws.
            m_TestResultEvent(this, eventArgs);
        }

        /// <summary>
        /// just for script, because script does not have testType info, and it is always for singleTest
        /// </summary>
        public void RunTest(ADCommonType.TestType testType, ADCommonType.DeviceTestItem testItem, ADCommonType.SelectDevice selectDevice) 
        {
            //Due to when IT execute script, it cannot run something that is not support, but UI mode can.
            //So, add IsDeviceCheckSupport check this to ensure test will run smoothly.(CTO, Support)
            foreach (var device in m_DeviceList)
            {
                // Only the entry whose m_DeviceTypeForMulitDevice matches the requested device is
                // checked; if none matches, the support check is skipped and the test runs anyway.
                if (device.m_DeviceTypeForMulitDevice == selectDevice.m_DeviceTypeForMulitDevice)
                {
                    string output = string.Empty;
                    string deviceName = device.m_DeviceTypeForMulitDevice;

                    // The support check only blocks the test when the item is selected. An
                    // unsupported item that is already unselected falls through and still reaches
                    // RunDeviceTestItem below.
                    if (!device.IsDeviceCheckSupport(m_dBasicSysInfo, testItem.m_OptionName, ref output)) //Check fail
                    {
                        if (testItem.m_SelectStatus) //If the options that have failed NEED to be tested, modify their m_SelectStatus.
                        {
                            // Clearing m_SelectStatus changes the caller's item object. After a
                            // NOT_SUPPORT report that item stays deselected.
                            testItem.m_SelectStatus = false; 
                            DiagnosticEvent.TestProgressEventArgs ProgressEventArgs;
                            ProgressEventArgs = new DiagnosticEvent.TestProgressEventArgs(m_Type,
                                                                                          deviceName,
                                                                                          testItem.m_OptionName,
                                                                                          100.0f,
                                                                                          string.Empty,
                                                                                          output,
                                                                                          DiagnosticEvent.TestProgressEventArgs.TestStatus.NOT_SUPPORT);
                            // This reports a finished NOT_SUPPORT result at 100 percent instead of
                            // running the test. It throws if no progress handler has been
                            // assigned.
                            m_TestProgressEvent(this, ProgressEventArgs);
                            // Returning here means the device-specific RunDeviceTestItem is never
                            // called for an item that failed the support check.
                            return;
                        }
                    }
                }
            }
            // This runs only the one item given, through the overridable overload rather than the
            // list-based one.
            RunDeviceTestItem(testType, testItem, selectDevice); //Only this testItem will be run.
        }

        public virtual void RunDeviceTestItem(ADCommonType.TestType testType, ADCommonType.DeviceTestItem testItem, ADCommonType.SelectDevice selectDevice)
        {

        }

        public static ManagementObjectSearcher GetManagementSearcher(string Key, string selectValue = "*")
        {
            // With Key "Win32_Processor" and the default selectValue this builds "select * from
            // Win32_Processor".
            return GetManagementSearcherSelfDefQuery("select " + selectValue + " from " + Key);
        }

        public static ManagementObjectSearcher GetManagementSearcherSelfDefQuery(string strQuery)
        {
            // Each call gets a searcher of its own, so a caller that has not finished enumerating
            // keeps its query.
            return new ManagementObjectSearcher(strQuery);
        }


        /// <summary>
        /// 所有的DriverData都需要读一个文件，耗时很长，建立一个初始化的单例来代替使用（主界面已经有在加Driver Data状态）
        /// </summary>
        public static List<WmiPnPSignedDriver> GetOneDeviceClassDriverData(DeviceClass tarDevClass)
        {
            // This uses double-checked locking so DeviceDriverInfo, which is slow to build, is
            // created once and shared by all device classes.
            if (m_DeviceDriverData == null)
            {
                lock (m_lockobj)
                {
                    if (m_DeviceDriverData == null)
                    {
                        m_DeviceDriverData = new DeviceDriverInfo();
                    }
                }
            }
            return m_DeviceDriverData.GetOneDeviceClassData(tarDevClass);
        }

        /// <summary>
        /// 所有的Device ID都需要读一个文件，耗时很长，建立一个初始化的单例来代替使用。
        /// （主界面暂时没有在加相关状态，暂且不提示测试前加载该内容）
        /// </summary>
        public static string GetOneDriverHardwareIDs(string tarCheckName, bool bCheckDeviceID = true)
        {
            // The list is filled completely in a local variable before being published. Other
            // threads therefore never see a half-loaded instance past the null check.
            if (m_DriverHardwareIdData == null) 
            { 
                // This uses its own lock object, so loading hardware IDs does not block loading
                // driver data.
                lock (m_lockHwIDobj) 
                { 
                    if (m_DriverHardwareIdData == null) 
                    { 
                        var tmpDHIDList = new WmiDriverHardwareIDsList(); 
                        tmpDHIDList.GetAllDriversHardwareIdViaWMI(); 
                        m_DriverHardwareIdData = tmpDHIDList; 
                    } 
                }
            }
            return m_DriverHardwareIdData.GetTheHardwareIDs(tarCheckName, bCheckDeviceID);
        }


        public void SetTestItemOptionList(ADCommonType.SelectDevice device, ADCommonType.DeviceTestItem testItem)
        {
            foreach (ADCommonType.SelectDevice selectDevice1 in m_UISelectDeviceList)//select device
            {
                if (selectDevice1.m_DeviceTypeForMulitDevice == device.m_DeviceTypeForMulitDevice)
                {
                    foreach (ADCommonType.DeviceTestItem item in selectDevice1.m_TestItemList)//test item.
                    {
                        // An item matches only when both option name and function type are equal,
                        // so the same option name under different function types is kept separate.
                        if (testItem.m_OptionName == item.m_OptionName && testItem.m_FunctionType == item.m_FunctionType)
                        {
                            item.m_SelectStatus = testItem.m_SelectStatus;//update test item select status
                            item.m_PeriodSec = testItem.m_PeriodSec;//update test item period second
                            item.m_CycleCount = testItem.m_CycleCount;
                            // Settings are copied by position. The incoming list must have the
                            // same order as the stored one and be no longer, or indexing throws.
                            if (testItem.CustomizeSettingList != null)
                            {
                                int i = 0;
                                foreach (ADCommonType.CustomizeSetting parameter1 in testItem.CustomizeSettingList)
                                {
                                    //add customer's choice of content here
                                    item.CustomizeSettingList[i++].SetParameterValue(parameter1.GetParameterValue());
                                }
                            }
                        }
                    }
                }
            }
        }

        public List<ADCommonType.CustomizeSetting> ConvertScriptCustomizeSetting(
            TestItemFromPlugin baseTestItem,
            List<ADCommonType.CustomizeSetting> scriptOptionList)
        {
            List<ADCommonType.CustomizeSetting> customizeSettingList = new List<ADCommonType.CustomizeSetting>();
            try
            {
                //copy basetestitem customize list to confige customizelist
                foreach (var customizeSetting in baseTestItem.CustomizeSettingList)
                {
                    ADCommonType.CustomizeSetting item = new ADCommonType.CustomizeSetting(customizeSetting);
                    customizeSettingList.Add(item);
                }

                //put customize option value to fianl testitem cus sturct
                foreach (var scriptOptions in scriptOptionList)
                {
                    foreach (var item in customizeSettingList)
                    {
                        // Matching is by substring, so one script option can set every base
                        // setting whose description contains it.
                        if (item.m_Description.Contains(scriptOptions.m_Description))
                        {
                            if(scriptOptions.m_SettingList == null || scriptOptions.m_SettingList.Count == 0)
                            {
                                //do not change default setting, because scripts do not config
                                break;
                            }
                            //m_ParameterType == string
                            else if (item.m_ParameterType == ADCommonType.CustomizeSetting.Type.STRING)
                            {
                                // The script value is trimmed and looked up among the allowed
                                // strings. An unknown value falls back to index 0, the first
                                // option.
                                int popValueIdx = item.m_SettingList.FindIndex(option => option.Trim().Equals(scriptOptions.m_SettingList[0].Trim()));
                                item.SetParameterValue((popValueIdx >= 0) ? popValueIdx : 0);
                            }
                            //m_ParameterType == long
                            else if (item.m_ParameterType == ADCommonType.CustomizeSetting.Type.LONG)
                            {
                                long inputValue = 0;
                                // A value that does not parse leaves the default unchanged. For
                                // example, "abc" is ignored while "30" sets 30.
                                if (Int64.TryParse(scriptOptions.m_SettingList[0], out inputValue))
                                    item.SetParameterValue(inputValue);
                            }
                            //others type, like int
                            else
                            {
                                int inputValue = 0;
                                if (Int32.TryParse(scriptOptions.m_SettingList[0], out inputValue))
                                    item.SetParameterValue(inputValue);
                            }
                        }
                    }
                }
                return customizeSettingList;
            }
            catch (Exception ex)
            {
                Log.e("[DeviceManager] ConvertScriptCustomizeSetting()", ex);
                // If an error occurs, the settings converted so far are returned, so a partial
                // list is possible.
                return customizeSettingList;
            }
        }

        /// <summary>
        /// For Cancel action
        /// </summary>
        /// <param name="device"></param>
        public void SetTestItemInCurrentList(ADCommonType.SelectDevice device)
        {
            // This rebuilds the cancel snapshot for the matching device with new item copies, so
            // later changes to the source items do not show here.
            foreach (ADCommonType.SelectDevice temp in m_CurrentDeviceList)
            {
                if (temp.m_DeviceTypeForMulitDevice == device.m_DeviceTypeForMulitDevice)
                {
                    temp.m_TestItemList.Clear();
                    foreach (ADCommonType.DeviceTestItem item in device.m_TestItemList)
                    {
                        temp.m_TestItemList.Add(new ADCommonType.DeviceTestItem(item.m_OptionName, item.m_FunctionType, item.m_SelectStatus, item.m_TestResult, true, item.CustomizeSettingList));
                    }
                }
            }
        }

        protected void SetAllTestItmeList()
        {
            // The lists are built on a background thread and put in place whole when it ends, the
            // select list first. Until then readers see the earlier lists, and nothing waits.
            System.Threading.Thread thread1 = new System.Threading.Thread(delegate()
            {
                List<ADCommonType.SelectDevice> uiSelectDeviceList = new List<ADCommonType.SelectDevice>();
                List<ADCommonType.SelectDevice> currentDeviceList = new List<ADCommonType.SelectDevice>(m_CurrentDeviceList);
                foreach (Device device in m_DeviceList)
                {
                    List<ADCommonType.DeviceTestItem> list = new List<ADCommonType.DeviceTestItem>();
                    foreach (TestItemFromPlugin item2 in device.m_TestItemFormPluginList)
                    {
                        // Every item starts deselected with no result. Support is judged once,
                        // from the system inventory at the time of this call.
                        ADCommonType.DeviceTestItem item1 = new ADCommonType.DeviceTestItem(item2.GetTestItemName(), item2.GetFunctionType(), false, item2.IsSupportParallel, ADCommonType.TestExcuteResult.NONE, item2.IsSupport(m_dBasicSysInfo), item2.CustomizeSettingList);//每次test选列表
                        list.Add(item1);
                    }
                    // A device with no test items gets no UI entry, but it still gets a cancel
                    // entry just below.
                    if (list.Count > 0)
                    {
                        uiSelectDeviceList.Add(new ADCommonType.SelectDevice(list, device.m_DeviceTypeForMulitDevice, device.m_Name, m_Type));//每次test选列表
                    }
                    // Each call appends cancel entries without clearing the list first, so calling
                    // again adds duplicates.
                    currentDeviceList.Add(new ADCommonType.SelectDevice(new List<ADCommonType.DeviceTestItem>(), device.m_DeviceTypeForMulitDevice, device.m_Name, m_Type));//cancel
                }
                m_UISelectDeviceList = uiSelectDeviceList;
                m_CurrentDeviceList = currentDeviceList;
            });

            thread1.Start();
        }
    }
}
