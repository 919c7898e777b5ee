// A disk test module as the diagnostics engine builds one on the DiagnosticPlugin library: its
// devices and test items, judged by the InExclusionConfig.xml of the working folder, and their
// SMART information, read on the queue scheduler's worker thread.
using System;
using System.Collections.Generic;
using System.Threading;
using ADCommonType;
using Alririo.CareCenter.ACCUtilities;
using DiagnosticPlugin;
using QueueScheduler;

namespace DiagnosticModule
{
    internal class DiskModule : DeviceManager
    {
        public List<DiskDriveDetail> m_DiskDetails = new List<DiskDriveDetail>();

        public DiskModule()
        {
            // Set before AddDisk runs, because AddDisk copies it onto each Device.
            m_Type = "HDD";
            m_dBasicSysInfo[SystemInfoKey.Brand] = CheckEnvironment.Instance.CheckBrand();
        }

        public override List<Device> GenerateDevices()
        {
            AddDisk("NVMe SSD 512GB", "2.1", HDDDriveType.NVME_M2);
            AddDisk("HDD 1TB", "1.0", HDDDriveType.SATA);
            SetAllTestItmeList();
            return m_DeviceList;
        }

        private void AddDisk(string model, string firmware, HDDDriveType type)
        {
            // Both numbers are taken before the Add, so drive numbers are 0-based and device
            // numbers 1-based. The NVMe disk is drive 0 and device 1; the HDD is drive 1 and
            // device 2.
            m_DiskDetails.Add(new DiskDriveDetail { driveType = type, m_iDiskDriveNumber = m_DeviceList.Count, m_ModelName = model });
            Device disk = new Device { m_Type = m_Type, m_Name = model };
            disk.m_HWInfo.Add(new DeviceInfo { m_key = "ModelName", m_value = model });
            disk.m_HWInfo.Add(new DeviceInfo { m_key = "Firmware", m_value = firmware });
            disk.GenerateDeviceTypeForMulitDevice(m_DeviceList.Count + 1);
            disk.m_TestItemFormPluginList.Add(new TestItemFromPlugin(disk, "SMART Check", FUNCTION_TEST));
            disk.m_TestItemFormPluginList.Add(new TestItemFromPlugin(disk, "Surface Scan", STRESS_TEST));
            m_DeviceList.Add(disk);
        }
    }

    internal static class Program
    {
        private static void Main()
        {
            DiskModule module = new DiskModule();
            module.m_TestProgressEvent = (s, e) => Console.WriteLine("    " + e.m_TestItem + ": " + e.m_Status + " - " + e.m_Message);
            module.GenerateDevices();
            // The lists are filled on a thread of their own.
            while (module.m_CurrentDeviceList.Count < module.m_DeviceList.Count)
            {
                // Polls every 50 ms, with no timeout.
                Thread.Sleep(50);
            }

            Console.WriteLine("Brand: " + module.m_dBasicSysInfo[SystemInfoKey.Brand]);
            foreach (SelectDevice device in module.m_UISelectDeviceList)
            {
                Console.WriteLine(device.m_DeviceTypeForMulitDevice);
                foreach (DeviceTestItem item in device.m_TestItemList)
                {
                    Console.WriteLine("  " + item.m_OptionName + " (" + item.m_FunctionType + "): " + (item.m_IsSupport ? "offered" : "not offered"));
                    // Only offered items are marked selected before each one is run.
                    item.m_SelectStatus = item.m_IsSupport;
                    module.RunTest(TestType.Single, item, device);
                }
            }

            // Main blocks on this until the SMART handler has run, because the read completes on
            // the scheduler's thread.
            ManualResetEvent read = new ManualResetEvent(false);
            SMARTInfoQueueElem smart = new SMARTInfoQueueElem { m_list_drivedetail = module.m_DiskDetails };
            smart.m_SMARTInfoEventHandler = (s, e) =>
            {
                Console.WriteLine("SMART: " + e.m_SMARTInfoList.Count + " of " + module.m_DiskDetails.Count + " disks read" + e.m_Message);
                foreach (SMARTInfo disk in e.m_SMARTInfoList)
                {
                    Console.WriteLine("  " + disk.Model + ": " + disk.IsOK + ", " + disk.Attributes.Count + " attributes");
                }
                read.Set();
            };
            new Scheduler().Add(smart, 60000);
            read.WaitOne();
        }
    }
}
