/*
 * Tests of the diagnostic plugin: which test items and device checks the include/exclude XML
 * allows for a given brand and disk, how DeviceManager reports a test that a check refuses, how
 * script options map onto a test item's settings, and that a WMI searcher keeps its own query.
 * SMART reading runs against a shell script posing as smartctl.exe under a temporary
 * ProgramFiles(x86), and NVMe health data comes from a replaced NVME.ReadHealthLogPage delegate;
 * Dispose puts both back. The last class feeds hand-built WM_DEVICECHANGE messages to
 * DeviceChangeDetector.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using ADCommonType;
using CareCenter.Tests.Helpers;
using DiagnosticEvent;
using DiagnosticPlugin;
using Xunit;

namespace CareCenter.Tests
{
    /// <summary>The include/exclude config is read once per process from the working folder.</summary>
    public class InExclusionConfigTests
    {
        /// <summary>
        /// The static constructor runs before the class's first test, so the XML is in place before
        /// anything here loads the config; the relative path puts it in whatever the working folder
        /// is.
        /// </summary>
        static InExclusionConfigTests()
        {
            // Per the asserts below: SMART Check is allowed only for the configured brand; Surface
            // Scan is barred when that brand owns a model matching "ssd%", which "SSD 512"
            // matches; an item not listed is allowed; and the Firmware check applies to SMART
            // Check on that brand's disks and fails unless the firmware matches "2.%".
            File.WriteAllText("InExclusionConfig.xml", @"<InExclusionConfig>
  <Disk type=""HDD"">
    <!-- Only the brand's own disks are read. -->
    <BasicTestItem name=""SMART Check"">
      <Include><property key=""Brand"" value=""Alririo""/></Include>
    </BasicTestItem>
    <BasicTestItem name=""Surface Scan"">
      <Exclude>
        <AND><property key=""Brand"" value=""Alririo""/><property key=""ModelName"" value=""ssd%""/></AND>
      </Exclude>
    </BasicTestItem>
    <DeviceCheck name=""Firmware"" failMessage=""Firmware too old"">
      <TestContent><Item key=""Firmware"" value=""2.%""/></TestContent>
      <TestItem><Item key=""SMART Check""/></TestItem>
      <Include><property key=""Brand"" value=""Alririo""/></Include>
    </DeviceCheck>
  </Disk>
</InExclusionConfig>");
        }

        private static Device Disk(string model, string firmware)
        {
            // GenerateDeviceTypeForMulitDevice(1) fills m_DeviceTypeForMulitDevice, which the
            // RunTest case hands to SelectDevice and expects back as the device name in the
            // progress event.
            Device disk = new Device { m_Type = "HDD", m_Name = model };
            disk.m_HWInfo.Add(new DeviceInfo { m_key = "ModelName", m_value = model });
            disk.m_HWInfo.Add(new DeviceInfo { m_key = "Firmware", m_value = firmware });
            disk.GenerateDeviceTypeForMulitDevice(1);
            return disk;
        }

        private static Dictionary<SystemInfoKey, string> Brand(string brand)
        {
            return new Dictionary<SystemInfoKey, string> { { SystemInfoKey.Brand, brand } };
        }

        [Fact]
        public void TestItemsAreIncludedOrExcludedByTheConfig()
        {
            Device ssd = Disk("SSD 512", "2.1");
            Device hdd = Disk("HDD 1TB", "2.1");
            Assert.True(new TestItemFromPlugin(ssd, "SMART Check", DeviceManager.FUNCTION_TEST).IsSupport(Brand("Alririo")));
            Assert.False(new TestItemFromPlugin(ssd, "SMART Check", DeviceManager.FUNCTION_TEST).IsSupport(Brand("Gateway")));
            Assert.False(new TestItemFromPlugin(ssd, "Surface Scan", DeviceManager.STRESS_TEST).IsSupport(Brand("Alririo")));
            Assert.True(new TestItemFromPlugin(hdd, "Surface Scan", DeviceManager.STRESS_TEST).IsSupport(Brand("Alririo")));
            Assert.True(new TestItemFromPlugin(ssd, "Surface Scan", DeviceManager.STRESS_TEST).IsSupport(Brand("Gateway")));
            Assert.True(new TestItemFromPlugin(ssd, "Read Test", DeviceManager.FUNCTION_TEST).IsSupport(Brand("Alririo")));

            string message = null;
            // message is only checked after the failing call; the other brand's disk with the same
            // old firmware passes because the check's Include does not match that brand.
            Assert.True(hdd.IsDeviceCheckSupport(Brand("Alririo"), "SMART Check", ref message));
            Assert.False(Disk("HDD 1TB", "1.0").IsDeviceCheckSupport(Brand("Alririo"), "SMART Check", ref message));
            Assert.Equal("Firmware too old", message);
            Assert.True(Disk("HDD 1TB", "1.0").IsDeviceCheckSupport(Brand("Gateway"), "SMART Check", ref message));

            Device old = Disk("HDD 1TB", "1.0");
            DeviceManager manager = new DeviceManager { m_Type = "HDD", m_dBasicSysInfo = Brand("Alririo") };
            manager.m_DeviceList.Add(old);
            TestProgressEventArgs progress = null;
            manager.m_TestProgressEvent = (s, e) => progress = e;
            DeviceTestItem item = new DeviceTestItem("SMART Check", DeviceManager.FUNCTION_TEST, true, TestExcuteResult.NONE, true, null);

            // RunTest on the disk with firmware 1.0 must not run the item: it reports NOT_SUPPORT
            // with the check's failMessage through m_TestProgressEvent and clears the item's
            // m_SelectStatus.
            manager.RunTest(TestType.Single, item, new SelectDevice(new List<DeviceTestItem> { item }, old.m_DeviceTypeForMulitDevice, old.m_Name, "HDD"));

            Assert.Equal(TestProgressEventArgs.TestStatus.NOT_SUPPORT, progress.m_Status);
            Assert.Equal("Firmware too old", progress.m_Message);
            Assert.Equal(old.m_DeviceTypeForMulitDevice, progress.m_DeviceName);
            Assert.False(item.m_SelectStatus);
        }

        [Fact]
        public void ScriptOptionsSetTheTestItemsSettings()
        {
            // Options Quick and Full, with Quick, index 0, as the current value.
            CustomizeSetting mode = new CustomizeSetting("Scan mode", CustomizeSetting.Type.STRING, new List<string> { "Quick", "Full" }, 0);
            TestItemFromPlugin item = new TestItemFromPlugin(Disk("HDD", "2.0"), "Surface Scan", DeviceManager.STRESS_TEST, mode);
            DeviceManager manager = new DeviceManager();

            // The script's " Full " matches the Full option despite its spaces and gives index 1,
            // the unknown "Deep" gives 0, and mode itself still reads 0 afterwards.
            List<CustomizeSetting> full = manager.ConvertScriptCustomizeSetting(item, new List<CustomizeSetting> { new CustomizeSetting("mode", CustomizeSetting.Type.STRING, new List<string> { " Full " }, null) });
            List<CustomizeSetting> unknown = manager.ConvertScriptCustomizeSetting(item, new List<CustomizeSetting> { new CustomizeSetting("mode", CustomizeSetting.Type.STRING, new List<string> { "Deep" }, null) });

            Assert.Equal(1, full[0].GetParameterValue());
            Assert.Equal(0, unknown[0].GetParameterValue());
            Assert.Equal(0, mode.GetParameterValue());
        }

        [Fact]
        public void EachHardwareQueryKeepsItsOwnSearcher()
        {
            // The processor searcher is taken first; the second query must leave its query string
            // as it was.
            System.Management.ManagementObjectSearcher processors = DeviceManager.GetManagementSearcher("Win32_Processor");
            DeviceManager.GetManagementSearcherSelfDefQuery("select Model from Win32_DiskDrive");

            Assert.Equal("select * from Win32_Processor", processors.Query.QueryString);
        }
    }

    [Collection("Machine")]
    public class SMARTReadingTests : IDisposable
    {
        /// <summary>
        /// Fake install root, the variable's old value and the real health-log reader, all put back
        /// in Dispose after each test.
        /// </summary>
        private readonly string _programFiles = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        private readonly string _oldProgramFiles = Environment.GetEnvironmentVariable("ProgramFiles(x86)");
        private readonly Func<int, byte[]> _readHealthLogPage = NVME.ReadHealthLogPage;

        /// <summary>
        /// Sample smartctl -a text: attributes 5 and 180 are below their thresholds and marked
        /// FAILING_NOW, 190's worst value 030 is below its threshold 045 though WHEN_FAILED is "-",
        /// and attribute 200 follows the error-log line, outside the table, so the expected keys
        /// are 5, 9, 180 and 190.
        /// </summary>
        private const string Output = @"smartctl 7.3 [made-up]
=== START OF INFORMATION SECTION ===
Device Model:     Made Up Disk
SMART support is: Available - device has SMART capability.
SMART support is: Enabled

=== START OF READ SMART DATA SECTION ===
Short self-test routine
recommended polling time: 	 (   2) minutes.
Extended self-test routine
recommended polling time: 	 ( 120) minutes.
					Conveyance Self-test supported.
					Selective Self-test supported.

SMART Attributes Data Structure revision number: 16
Vendor Specific SMART Attributes with Thresholds:
ID# ATTRIBUTE_NAME          FLAG     VALUE WORST THRESH TYPE      UPDATED  WHEN_FAILED RAW_VALUE
  5 Reallocated_Sector_Ct   0x0033   005   005   010    Pre-fail  Always   FAILING_NOW 2000
  9 Power_On_Hours          0x0032   099   099   000    Old_age   Always       -       1234
180 Unused_Rsvd_Blk_Cnt_Tot 0x0033   004   004   005    Pre-fail  Always   FAILING_NOW 3
190 Airflow_Temperature_Cel 0x0022   060   030   045    Old_age   Always       -       40 (Min/Max 20/45)

SMART Error Log Version: 1
200 Multi_Zone_Error_Rate   0x0008   100   100   000    Old_age   Offline      -       0
";

        public SMARTReadingTests()
        {
            // smartctl.exe of the install folder: answers -s on and -a, and hangs on drive 8's
            // -s on and on drive 9's -a.
            string bin = Path.Combine(_programFiles, "Alririo", "Care Center", "smartmontools", "bin");
            Directory.CreateDirectory(bin);
            // Line ends become LF, so the file holds the same text whatever line ends this source
            // file was checked out with.
            File.WriteAllText(Path.Combine(bin, "output.txt"), Output.Replace("\r\n", "\n"));
            string tool = Path.Combine(bin, "smartctl.exe");
            // smartctl.exe is a /bin/sh script made executable with chmod, so these tests need a
            // shell and chmod on the machine.
            File.WriteAllText(tool, "#!/bin/sh\ncase \"$1 $2\" in \"/dev/pd8 -s\"|\"/dev/pd9 -a\") exec sleep 60;; esac\n"
                + "if [ \"$2\" = \"-s\" ]; then echo 'SMART Enabled.'; else cat \"$(dirname \"$0\")/output.txt\"; fi\n");
            System.Diagnostics.Process.Start("chmod", "+x \"" + tool + "\"").WaitForExit();
            // Points ProgramFiles(x86) at the temporary root, under which the smartmontools\bin
            // folder above was built.
            Environment.SetEnvironmentVariable("ProgramFiles(x86)", _programFiles);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("ProgramFiles(x86)", _oldProgramFiles);
            NVME.ReadHealthLogPage = _readHealthLogPage;
            Directory.Delete(_programFiles, true);
        }

        /// <summary>
        /// DoWork runs on this thread, and the event it raises is what the caller gets; the result
        /// is null if none was raised.
        /// </summary>
        private static SMARTInfoEvent Read(params DiskDriveDetail[] disks)
        {
            SMARTInfoEvent result = null;
            SMARTInfoQueueElem worker = new SMARTInfoQueueElem { m_list_drivedetail = new List<DiskDriveDetail>(disks) };
            worker.m_SMARTInfoEventHandler = (s, e) => result = e;
            worker.DoWork();
            return result;
        }

        [Fact]
        public void SmartctlOutputGivesTheAttributesAndTheDiskStatus()
        {
            SMARTInfo disk = Read(new DiskDriveDetail { driveType = HDDDriveType.SATA, m_ModelName = "Made Up Disk", m_interface = "SATA" }).m_SMARTInfoList[0];

            Assert.Equal(QuerySMARTInfoResult.SMART_SUCCESS, disk.enumQueryRes);
            Assert.Equal(new[] { 5, 9, 180, 190 }, disk.Attributes.Keys);
            Assert.Equal("Error", disk.Attributes[5].m_IsOK);
            Assert.Equal("Error", disk.Attributes[180].m_IsOK);
            // 180 is B4 in hex; the attribute gets a vendor-specific label rather than smartctl's
            // name for it.
            Assert.Equal("(B4) Vendor Specific", disk.Attributes[180].m_Attribute);
            Assert.Equal("Warning", disk.Attributes[190].m_IsOK);
            Assert.Equal("40 (Min/Max 20/45)", disk.Attributes[190].m_Data);
            // With attributes in Error the disk as a whole is RET_FAIL; 2 and 120 are the minutes
            // from the two self-test lines.
            Assert.Equal(SMARTStatus.RET_FAIL, disk.IsOK);
            Assert.True(disk.isSupportConveyance);
            Assert.Equal(2, disk.selfTestTime.m_iTimeShort);
            Assert.Equal(120, disk.selfTestTime.m_iTimeLong);
        }

        [Fact]
        public void UsbDisksAreNotRead()
        {
            // A USB disk gives no SMART entry, only a "Not support" line with its model name in
            // the message.
            SMARTInfoEvent result = Read(new DiskDriveDetail { driveType = HDDDriveType.USB_HDD, m_ModelName = "Stick" });
            Assert.Empty(result.m_SMARTInfoList);
            Assert.Contains("Stick: Not support", result.m_Message);
        }

        [Fact]
        public void StopWorkEndsAHungSmartctl()
        {
            // Drive 8 hangs on -s on and drive 9 on -a, each for 60 seconds; both workers are
            // added with 1500, and both results must arrive within 20 seconds and hold no SMART
            // entries, so the hung tool is ended rather than waited for.
            QueueScheduler.Scheduler scheduler = new QueueScheduler.Scheduler();
            List<SMARTInfoEvent> results = new List<SMARTInfoEvent>();
            foreach (int drive in new[] { 8, 9 })
            {
                SMARTInfoQueueElem worker = new SMARTInfoQueueElem { m_list_drivedetail = new List<DiskDriveDetail> { new DiskDriveDetail { driveType = HDDDriveType.SATA, m_iDiskDriveNumber = drive } } };
                worker.m_SMARTInfoEventHandler = (s, e) => { lock (results) { results.Add(e); } };
                scheduler.Add(worker, 1500);
            }
            for (int waited = 0; results.Count < 2 && waited < 20000; waited += 100)
            {
                Thread.Sleep(100);
            }
            Assert.Equal(2, results.Count);
            Assert.Empty(results[0].m_SMARTInfoList);
            Assert.Empty(results[1].m_SMARTInfoList);
        }

        [Fact]
        public void NvmeHealthLogMapsToAttributes()
        {
            // A 512-byte NVMe SMART/Health log page: byte 0 is the critical warning, bytes 1-2 the
            // composite temperature in kelvin, byte 3 the available spare, bytes from 32 the data
            // units read and bytes from 128 the power-on hours, all little-endian.
            byte[] page = new byte[512];
            page[0] = 0x02;
            BitConverter.GetBytes((ushort)318).CopyTo(page, 1);
            page[3] = 100;
            BitConverter.GetBytes(70000UL).CopyTo(page, 32);
            BitConverter.GetBytes(1234567UL).CopyTo(page, 128);
            // Only drive 3 has a page; any other drive gets null, which the last check shows
            // yields no entry.
            NVME.ReadHealthLogPage = drive => drive == 3 ? page : null;

            SMARTInfo disk = Read(new DiskDriveDetail { driveType = HDDDriveType.NVME_M2, m_iDiskDriveNumber = 3 }).m_SMARTInfoList[0];

            // The page becomes 19 attributes; the critical-warning byte marks attribute 2 as
            // Warning and the disk RET_WARNING, and 318 K minus 273.15 gives the 44.85 °C of
            // attribute 6.
            Assert.Equal(19, disk.Attributes.Count);
            Assert.Equal(SMARTStatus.RET_WARNING, disk.IsOK);
            Assert.Equal("Warning", disk.Attributes[2].m_IsOK);
            Assert.Equal(44.85, disk.Attributes[6].m_RawData, 2);
            Assert.Equal("100", disk.Attributes[7].m_Data);
            Assert.Equal("70000", disk.Attributes[0x0A].m_Data);
            Assert.Equal(1234567, disk.Attributes[0x10].m_RawData);
            Assert.Empty(Read(new DiskDriveDetail { driveType = HDDDriveType.NVME_M2, m_iDiskDriveNumber = 4 }).m_SMARTInfoList);
        }
    }

    public class DeviceInterfaceTests
    {
        [Fact]
        public void DeviceInterfaceArrivalRaisesTheEventAndVolumesDoNot()
        {
            DeviceChangeDetector detector = new DeviceChangeDetector(Guid.Empty, null);
            int raised = 0;
            detector.DevicesChangeEvent += (s, e) => raised++;
            // Offset 4 of the DEV_BROADCAST_HDR is dbch_devicetype, the one field the two messages
            // set.
            IntPtr broadcast = Marshal.AllocHGlobal(32);
            try
            {
                Marshal.WriteInt32(broadcast, 4, Win32Wrapper.DBT_DEVTYP_DEVICEINTERFACE);
                // 0x8000 is DBT_DEVICEARRIVAL for a device interface and must raise the event;
                // 0x8004 is DBT_DEVICEREMOVECOMPLETE for a volume, type 2, and must not, so raised
                // ends at 1.
                System.Windows.Forms.Message arrival = System.Windows.Forms.Message.Create(IntPtr.Zero, Win32Wrapper.WM_DEVICECHANGE, (IntPtr)0x8000, broadcast);
                detector.ParserWinProcMessage(ref arrival);
                Marshal.WriteInt32(broadcast, 4, 2);
                System.Windows.Forms.Message volume = System.Windows.Forms.Message.Create(IntPtr.Zero, Win32Wrapper.WM_DEVICECHANGE, (IntPtr)0x8004, broadcast);
                detector.ParserWinProcMessage(ref volume);
            }
            finally
            {
                Marshal.FreeHGlobal(broadcast);
            }
            Assert.Equal(1, raised);
        }
    }
}
