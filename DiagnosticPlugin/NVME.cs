using System;
using System.Runtime.InteropServices;

namespace DiagnosticPlugin
{
    /// <summary>
    /// Reads the SMART / Health Information log page (02h) of an NVMe drive and tells its
    /// critical warnings.
    /// </summary>
    public class NVME
    {
        /// <summary>The log page's fields (NVM Express 1.3), little-endian as the drive gives them.</summary>
        public struct NVME_HEALTH_INFO_LOG
        {
            public byte CriticalWarning;
            /// <summary>Kelvin, 2 bytes.</summary>
            public byte[] Temperature;
            public byte AvailableSpare;
            public byte AvailableSpareThreshold;
            public byte PercentageUsed;
            /// <summary>The counters below are 16 bytes each.</summary>
            public byte[] DataUnitRead;
            public byte[] DataUnitWritten;
            public byte[] HostReadCommands;
            public byte[] HostWrittenCommands;
            public byte[] ControllerBusyTime;
            public byte[] PowerCycle;
            public byte[] PowerOnHours;
            public byte[] UnsafeShutdowns;
            public byte[] MediaErrors;
            public byte[] ErrorInfoLogEntryCount;

            /// <summary>
            /// The page must hold at least 192 bytes, through ErrorInfoLogEntryCount, or this
            /// throws. Bytes 6 to 31 and everything past 191 are not read.
            /// </summary>
            public static NVME_HEALTH_INFO_LOG FromLogPage(byte[] page)
            {
                // Copies the bytes, so each field keeps the drive's little-endian order and does
                // not share the page's array.
                Func<int, int, byte[]> field = (offset, length) =>
                {
                    byte[] bytes = new byte[length];
                    Array.Copy(page, offset, bytes, 0, length);
                    return bytes;
                };
                // Example: bytes 1 and 2 of 0x3C, 0x01 give 0x013C = 316 K, about 43 °C. The
                // 16-byte counters also run lowest byte first.
                return new NVME_HEALTH_INFO_LOG
                {
                    CriticalWarning = page[0],
                    Temperature = field(1, 2),
                    AvailableSpare = page[3],
                    AvailableSpareThreshold = page[4],
                    PercentageUsed = page[5],
                    DataUnitRead = field(32, 16),
                    DataUnitWritten = field(48, 16),
                    HostReadCommands = field(64, 16),
                    HostWrittenCommands = field(80, 16),
                    ControllerBusyTime = field(96, 16),
                    PowerCycle = field(112, 16),
                    PowerOnHours = field(128, 16),
                    UnsafeShutdowns = field(144, 16),
                    MediaErrors = field(160, 16),
                    ErrorInfoLogEntryCount = field(176, 16)
                };
            }
        }

        private const int LOG_PAGE_SIZE = 512;
        private const uint IOCTL_STORAGE_QUERY_PROPERTY = 0x002D1400;
        private const int StorageDeviceProtocolSpecificProperty = 50;
        private const int PropertyStandardQuery = 0;
        private const int ProtocolTypeNvme = 3;
        private const int NVMeDataTypeLogPage = 2;
        private const int NVME_LOG_PAGE_HEALTH_INFO = 2;
        /// <summary>PropertyId, QueryType, then STORAGE_PROTOCOL_SPECIFIC_DATA (40 bytes).</summary>
        private const int QUERY_HEADER_SIZE = 8 + 40;

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool DeviceIoControl(IntPtr hDevice, uint dwIoControlCode, byte[] lpInBuffer, int nInBufferSize,
            byte[] lpOutBuffer, int nOutBufferSize, out int lpBytesReturned, IntPtr lpOverlapped);

        /// <summary>
        /// Reads the health log page of \\.\PhysicalDrive&lt;drive&gt;; null when it cannot be read.
        /// Tests read made-up pages through it.
        /// </summary>
        internal static Func<int, byte[]> ReadHealthLogPage = ReadHealthLogPageFromDrive;

        /// <summary>The health log of an NVMe drive; status is the Win32 error when it fails.</summary>
        public bool QueryHealthInfo(int driveNumber, ref NVME_HEALTH_INFO_LOG log, ref int status)
        {
            byte[] page;
            // Any exception from the reader, a test one included, counts as an unreadable page.
            try
            {
                page = ReadHealthLogPage(driveNumber);
            }
            catch (Exception)
            {
                page = null;
            }
            if (page == null)
            {
                // log is left as the caller passed it. status is the last error that a
                // SetLastError P/Invoke recorded on this thread.
                status = Marshal.GetLastWin32Error();
                return false;
            }
            log = NVME_HEALTH_INFO_LOG.FromLogPage(page);
            status = 0;
            return true;
        }

        /// <summary>
        /// The health log of an NVMe drive behind the Intel Rapid Storage driver, which passes the
        /// same query on to the drive (see ADUtils.CheckIntelRstDriverSupport).
        /// </summary>
        public bool QueryIntelRstNvmeSMART(int driveNumber, ref NVME_HEALTH_INFO_LOG log, ref int status)
        {
            // Sends the same query as QueryHealthInfo; nothing here is specific to the Intel
            // driver.
            return QueryHealthInfo(driveNumber, ref log, ref status);
        }

        private static byte[] ReadHealthLogPageFromDrive(int driveNumber)
        {
            IntPtr handle = Win32Wrapper.CreateFile(@"\\.\PhysicalDrive" + driveNumber, -1073741824, 3, IntPtr.Zero, 3, 0, IntPtr.Zero);
            // -1 is INVALID_HANDLE_VALUE: the drive could not be opened.
            if (handle.ToInt64() == -1)
            {
                return null;
            }
            try
            {
                // One 560-byte buffer (48 header + 512 page) is both the input and the output.
                byte[] buffer = new byte[QUERY_HEADER_SIZE + LOG_PAGE_SIZE];
                BitConverter.GetBytes(StorageDeviceProtocolSpecificProperty).CopyTo(buffer, 0);
                BitConverter.GetBytes(PropertyStandardQuery).CopyTo(buffer, 4);
                BitConverter.GetBytes(ProtocolTypeNvme).CopyTo(buffer, 8);
                BitConverter.GetBytes(NVMeDataTypeLogPage).CopyTo(buffer, 12);
                BitConverter.GetBytes(NVME_LOG_PAGE_HEALTH_INFO).CopyTo(buffer, 16);
                // ProtocolDataOffset counts from STORAGE_PROTOCOL_SPECIFIC_DATA, which starts at
                // 8. So 40 puts the page at 8 + 40 = 48, where it is copied from below.
                BitConverter.GetBytes(40).CopyTo(buffer, 24);
                BitConverter.GetBytes(LOG_PAGE_SIZE).CopyTo(buffer, 28);
                int returned;
                // A short reply counts as a failure, so a partial page is never parsed.
                if (!DeviceIoControl(handle, IOCTL_STORAGE_QUERY_PROPERTY, buffer, buffer.Length, buffer, buffer.Length, out returned, IntPtr.Zero)
                    || returned < QUERY_HEADER_SIZE + LOG_PAGE_SIZE)
                {
                    return null;
                }
                byte[] page = new byte[LOG_PAGE_SIZE];
                Array.Copy(buffer, QUERY_HEADER_SIZE, page, 0, LOG_PAGE_SIZE);
                return page;
            }
            finally
            {
                Win32Wrapper.CloseHandle(handle);
            }
        }

        /// <summary>
        /// Bits can be set together: CriticalWarning 0x05 makes both this and
        /// isWarningReliabilityDegraded true.
        /// </summary>
        public bool isWarningAvailableSpareLow(NVME_HEALTH_INFO_LOG log)
        {
            return (log.CriticalWarning & 0x01) != 0;
        }

        public bool isWarningTemperatureThreshold(NVME_HEALTH_INFO_LOG log)
        {
            return (log.CriticalWarning & 0x02) != 0;
        }

        public bool isWarningReliabilityDegraded(NVME_HEALTH_INFO_LOG log)
        {
            return (log.CriticalWarning & 0x04) != 0;
        }

        public bool isWarningReadOnly(NVME_HEALTH_INFO_LOG log)
        {
            return (log.CriticalWarning & 0x08) != 0;
        }

        public bool isWarningVolatileMemoryBackupDeviceFailed(NVME_HEALTH_INFO_LOG log)
        {
            return (log.CriticalWarning & 0x10) != 0;
        }
    }
}
