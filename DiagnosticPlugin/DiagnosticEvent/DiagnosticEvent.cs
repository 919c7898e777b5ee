using System;
using System.Collections.Generic;
using ADCommonType;

namespace DiagnosticEvent
{
    public delegate void TestResultEventHandler(object sender, TestResultEventArgs e);

    public delegate void TestProgressEventHandler(object sender, TestProgressEventArgs e);

    public delegate void TestCancelledEventHandler(object sender, EventArgs e);

    public delegate void TestAllDoneEventHandler(object sender, EventArgs e);

    public delegate void InformationUpdateEventHandler(object sender, EventArgs e);

    public delegate void SMARTInfoEventHandler(object sender, SMARTInfoEvent e);

    /// <summary>The results of a device type's test items.</summary>
    public class TestResultEventArgs : EventArgs
    {
        public string m_DeviceType;
        public List<DeviceTestItem> m_TestItemList;
        public TestType m_TestType;

        public TestResultEventArgs(string deviceType, List<DeviceTestItem> testItemList, TestType testType)
        {
            m_DeviceType = deviceType;
            m_TestItemList = testItemList;
            m_TestType = testType;
        }
    }

    /// <summary>The progress of one test item of one device.</summary>
    public class TestProgressEventArgs : EventArgs
    {
        public enum TestStatus
        {
            RUNNING,
            PASS,
            FAIL,
            CANCEL,
            NOT_SUPPORT
        }

        public string m_ModuleType;
        public string m_DeviceName;
        public string m_TestItem;
        public float m_Percent;
        public string m_Detail;
        public string m_Message;
        public TestStatus m_Status;

        public TestProgressEventArgs(string moduleType, string deviceName, string testItem, float percent, string detail, string message, TestStatus status)
        {
            m_ModuleType = moduleType;
            m_DeviceName = deviceName;
            m_TestItem = testItem;
            m_Percent = percent;
            m_Detail = detail;
            m_Message = message;
            m_Status = status;
        }
    }

    /// <summary>The SMART information of the disks read, and a message on those that were not.</summary>
    public class SMARTInfoEvent : EventArgs
    {
        public List<SMARTInfo> m_SMARTInfoList;
        public string m_Message;

        public SMARTInfoEvent(List<SMARTInfo> smartInfoList, string message)
        {
            m_SMARTInfoList = smartInfoList;
            m_Message = message;
        }
    }
}
