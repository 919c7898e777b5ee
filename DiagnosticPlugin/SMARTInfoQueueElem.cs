/*
 * Collects SMART health data for a list of disks and reports it through a single event. DoWork
 * walks the disk list, and for each disk GetSMARTDATA picks a source. The source is a native ATA
 * pass-through read rated against thresholds, the smartctl command-line tool whose text output is
 * parsed, or an NVMe health-log query turned into numbered entries. Each source fills a SMARTInfo
 * with attributes and an overall OK, warning or fail status. StopWork may run on another thread:
 * it sets a flag checked between disks and kills the smartctl process held in a shared field.
 * Registry and WMI lookups locate the install folder that holds smartctl.
 */
using ADCommonType;
using DiagnosticEvent;
using LogDebug;
using Microsoft.Win32;
using QueueScheduler;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Threading;
using System.Xml.Linq;

namespace DiagnosticPlugin
{
    /// <summary>
    /// A caller sets up the worker through its public fields m_method, m_list_drivedetail and
    /// m_SMARTInfoEventHandler before running DoWork, since the constructor sets nothing. The
    /// smartctl executable is found under the install folder. The allow-list file and the debug
    /// override files are found relative to the current directory.
    /// </summary>
    public class SMARTInfoQueueElem : QueueWorker
    {
        #region Exported DLL functions
        /// <summary>
        /// ATAQuerySMARTData passes a 512-byte buffer here and reads it afterwards as 30
        /// twelve-byte attribute entries starting at offset 2. The last argument carries back an
        /// error value that the caller logs when the call returns false.
        /// </summary>
        [DllImport("NativeUtilities.dll", SetLastError = true, CharSet = CharSet.Auto)]
        public static extern bool ATAGetSMARTRevDriveData(IntPtr hDevice, ref byte bDriveNum, byte[] ptrRetBuf, ref ulong dwErr);

        /// <summary>
        /// ATAQuerySMARTData passes the same buffer it used for the data read and reads ids and
        /// thresholds back at the same 12-byte stride. The data values must therefore be copied out
        /// before this call.
        /// </summary>
        [DllImport("NativeUtilities.dll", SetLastError = true, CharSet = CharSet.Auto)]
        public static extern bool ATAGetSMARTRevDriveThreshold(IntPtr hDevice, ref byte bDriveNum, byte[] ptrRetBuf, ref ulong dwErr);
        #endregion

        #region NVM Express 1.3 SMART Attributes
        /// <summary>
        /// NVMEQuerySMARTData prefixes each of these labels with its entry number in hex. This
        /// first one becomes "(1) Critical Warning - Available Spare Space is Lower Than
        /// Threshold", and the error-log count, entry 0x13, becomes "(13) Number of Error
        /// Information Log Entries".
        /// </summary>
        public const string NVME_SMARTATTNAME_CRITICALWARNING_AVAILABLE_SPARE_LOW = "Critical Warning - Available Spare Space is Lower Than Threshold";
        public const string NVME_SMARTATTNAME_CRITICALWARNING_TEMPERATURE_EXCEED_THRESHOLD = "Critical Warning -Temperature Exceed Threshold";
        public const string NVME_SMARTATTNAME_CRITICALWARNING_RELIABILITY_DEGRADED = "Critical Warning - Drive's Reliability Degraded";
        public const string NVME_SMARTATTNAME_CRITICALWARNING_READ_ONLY = "Critical Warning - Drive is Read Only";
        public const string NVME_SMARTATTNAME_CRITICALWARNING_VOLATILE_MEMORY_BACKUP_DEVICE_FAILED = "Critical Warning - Volatile Memory Backup Device Failed";
        /// <summary>
        /// The value stored under this label is the raw temperature field minus 273.15, so the
        /// Celsius unit in the label matches what is stored.
        /// </summary>
        public const string NVME_SMARTATTNAME_TEMPERATURE = "Temperature(in Celsius)";
        public const string NVME_SMARTATTNAME_AVAILABLE_SPARE = "Available Spare (0%~100%)";
        public const string NVME_SMARTATTNAME_AVAILABLE_SPARE_THRESHOLD = "Available Spare Threshold (0%~100%)";
        public const string NVME_SMARTATTNAME_PERCENTAGE_USED = "Percentage Used (Estimated Life Endurance)";
        /// <summary>
        /// The data-unit counters are stored exactly as read from the log, without multiplying by
        /// the unit size named in these labels.
        /// </summary>
        public const string NVME_SMARTATTNAME_DATA_UNIT_READ = "Data Unit Read (in 1000 units)";
        public const string NVME_SMARTATTNAME_DATA_UNIT_WRITTEN = "Data Unit Written (in 1000 units)";
        public const string NVME_SMARTATTNAME_HOST_READ_COMMAND = "Host Read Commands";
        public const string NVME_SMARTATTNAME_HOST_WRITE_COMMAND = "Host Write Commands";
        public const string NVME_SMARTATTNAME_CONTROLLER_BUSY_TIME = "Controller Busy Time";
        public const string NVME_SMARTATTNAME_POWER_CYCLE = "Power Cycle";
        public const string NVME_SMARTATTNAME_POWERON_HOURS = "Power OnHours";
        public const string NVME_SMARTATTNAME_UNSAFE_SHUTDOWNS = "Unsafe Shutdowns";
        public const string NVME_SMARTATTNAME_MEDIAERRORS = "Media and Data Integrity Errors";
        public const string NVME_SMARTATTNAME_ERRORINFO_LOGENTRYCOUNT = "Number of Error Information Log Entries";
        #endregion

        /// <summary>
        /// The enum's default value means the read path is chosen by drive type. Any other value
        /// forces ATA, smartctl or NVMe for every disk, and only after SMARTMonToolEnableSMART
        /// succeeds for that disk.
        /// </summary>
        public METHOD_GETSMARTINFO m_method;  //Method to get SMART Info.

        /// <summary>
        /// DoWork iterates this list directly and in order, so it must be assigned before DoWork
        /// runs. Entries are read but never changed here.
        /// </summary>
        public List<DiskDriveDetail> m_list_drivedetail;    //List of devices

        /// <summary>
        /// DoWork sets this to the disk being read just before it calls GetSMARTDATA.
        /// </summary>
        private DiskDriveDetail m_currentDisk;  //current available device for smart information

        /// <summary>
        /// StopWork sets this flag, possibly from another thread. DoWork checks it only before
        /// starting each disk, so a read already in progress is ended by killing the process, not
        /// by this flag.
        /// </summary>
        private bool b_IsTimeout = false;
        /// <summary>
        /// Holds the most recent smartctl process started by SMARTMonToolEnableSMART or
        /// SMARTMonToolReadSmartInfo. Each new start overwrites it, and
        /// StopSMARTMonToolReadSmartInfo kills and closes whatever it holds at that moment.
        /// </summary>
        private Process pSMARTInfoProcess = null;

        /// <summary>
        /// The allow-list XML path, fixed from the current directory when the object is
        /// constructed. ParserSmartctlResult consults it only for attributes whose worst and
        /// threshold values are both zero.
        /// </summary>
        private string HDDSmartDataListFile = Directory.GetCurrentDirectory() + "\\Plugin\\HDDSmartDataLists.xml";

        //Handle progress event
        public SMARTInfoEventHandler m_SMARTInfoEventHandler = null;

        /// <summary>
        /// Scratch record of the SMART feature state. ParserSmartctlResult replaces it at the start
        /// of every parse, so it only reflects the last disk parsed through smartctl.
        /// </summary>
        public DiskSCSIInfo m_tmpSCSIDiskInfo = new DiskSCSIInfo();

        //Default Constructor
        public SMARTInfoQueueElem()
        {

        }

        //Overide DoWork to do job
        public void DoWork()
        {
            //Check if device timeout or not
            List<SMARTInfo> RetDataList = new List<SMARTInfo>();
            // Gathers user-facing text for disks that cannot be read, such as a timeout or an
            // unsupported USB disk. It is sent with the event only when no disk succeeded.
            String sMSG = String.Empty;
            // Each disk gets a fresh SMARTInfo. Only successful reads are added to RetDataList, so
            // unsupported and failed disks show up only in sMSG or the log.
            foreach (DiskDriveDetail detail in m_list_drivedetail)
            {
                // The flag is tested before each disk, so after StopWork the current disk still
                // finishes or fails and the remaining disks are skipped. The timeout text replaces
                // any messages gathered so far instead of being appended.
                if (b_IsTimeout)
                {
                    Log.i("[SMARTInfoQueueElem] DoWork(): Timeout! Stop !");
                    sMSG = "\nTimeout to read smart information, please try again latter.";
                    break;
                }

                Log.i("[SMARTInfoQueueElem] DoWork(): Start to read smart information for disk id: " + detail.m_iDiskDriveNumber + " - " + detail.m_iRAIDCompNumber);
                SMARTInfo diskSMARTInfo = new SMARTInfo();

                // USB HDD, USB SSD and UFD entries are never queried. They are marked not
                // supported on an object that is not added to the results, and only the USB SSD
                // case adds no user message.
                if ((detail.driveType == HDDDriveType.USB_HDD) || (detail.driveType == HDDDriveType.USB_SSD) || (detail.driveType == HDDDriveType.UFD))
                {
                    diskSMARTInfo.enumQueryRes = QuerySMARTInfoResult.SMART_NOT_SUPPORT;
                    if (detail.driveType != HDDDriveType.USB_SSD)
                        sMSG = sMSG + "\nSmart information of disk " + detail.m_ModelName + ": Not support";
                }
                else
                {
                    //Try Method1.
                    m_currentDisk = detail;
                    // GetSMARTDATA may replace diskSMARTInfo through the ref parameter, because
                    // the ATA and smartctl readers build a new object. That is why model, serial
                    // and type are set after the call, on whatever object comes back.
                    if (GetSMARTDATA(detail, ref diskSMARTInfo))
                    {
                        diskSMARTInfo.Model = detail.m_ModelName;
                        diskSMARTInfo.Serial = detail.m_SerialNum;
                        diskSMARTInfo.Type = detail.m_interface;
                        // SMART_SUCCESS only means data was read. The health verdict, which may
                        // still be fail or warning, is carried separately in IsOK as set by the
                        // reader.
                        diskSMARTInfo.enumQueryRes = QuerySMARTInfoResult.SMART_SUCCESS;
                        RetDataList.Add(diskSMARTInfo);
                        Log.i("[SMARTInfoQueueElem] DoWork(): Query success for disk id: " + detail.m_iDiskDriveNumber + " - " + detail.m_iRAIDCompNumber + "msg: " + sMSG);
                    }
                    else
                    {
                        // On failure the object may be a new one built by a reader. It is labelled
                        // with model and serial and marked SMART_ERROR, but it is not added to
                        // RetDataList.
                        if (diskSMARTInfo != null)
                        {
                            diskSMARTInfo.Model = detail.m_ModelName;
                            diskSMARTInfo.Serial = detail.m_SerialNum;
                        }

                        diskSMARTInfo.enumQueryRes = QuerySMARTInfoResult.SMART_ERROR;

                        Log.i("[SMARTInfoQueueElem] DoWork(): Failed to read smart information for disk id: " + detail.m_iDiskDriveNumber + " - " + detail.m_iRAIDCompNumber);
                        Log.i("[SMARTInfoQueueElem] DoWork(): Smart information of disk " + detail.m_ModelName + ": cannot read the smart information, please try again.");
                    }


                    Log.i("[SMARTInfoQueueElem] DoWork(): Finish reading smart information for disk id: " + detail.m_iDiskDriveNumber + " - " + detail.m_iRAIDCompNumber);
                }
            }

            //Send progress event
            if (m_SMARTInfoEventHandler != null)
            {
                Log.i("[SMARTInfoQueueElem] DoWork(): Send progress event");
                // Any successful disk clears the collected messages. The event then carries either
                // results with an empty message or an empty list with the reasons; with no disks
                // at all, both are empty.
                if (RetDataList.Count() > 0)
                {
                    sMSG = string.Empty;
                }
                // The event is raised once, after all disks, on the thread that ran DoWork, and
                // only if a handler was assigned.
                m_SMARTInfoEventHandler(this, new SMARTInfoEvent(RetDataList, sMSG));
            }
        }

        /// <summary>
        /// Ends a run from another thread. The flag stops the disk loop at the next disk, and
        /// killing the current smartctl ends the blocking output read inside the reader so that
        /// DoWork can get back to the flag check.
        /// </summary>
        public void StopWork()
        {
            b_IsTimeout = true;

            StopSMARTMonToolReadSmartInfo();
        }

        /// <summary>
        /// Chooses the read path for one disk and returns whether it produced data. An explicit
        /// m_method first requires SMARTMonToolEnableSMART to succeed, which returns true for NVMe
        /// types before running smartctl. With the default method, the drive type picks both the
        /// enable step and the reader. Any exception is logged and becomes a false result.
        /// </summary>
        public bool GetSMARTDATA(DiskDriveDetail _detail, ref SMARTInfo RetSmartInfo)
        {
            bool bQuerySmart = false;
            #region Try to get smart info
            HDDDriveType enumHDDType = _detail.driveType;
            try
            {
                Log.i("[SMARTInfoQueueElem] GetSMARTDATA(): the drive type: " + enumHDDType);
                // The buffer is handed to the ATA and smartctl readers, but only the ATA reader
                // fills it with data.
                Byte[] SMARTDataBuffer = new Byte[512];
                Log.i("[SMARTInfoQueueElem] GetSMARTDATA(): apply method: " + m_method.ToString());
                // default(METHOD_GETSMARTINFO) is the enum's zero value. Only that value routes by
                // drive type; every other value takes the forced-method switch.
                if (m_method != default(METHOD_GETSMARTINFO))
                {
                    if (SMARTMonToolEnableSMART(_detail))
                    {
                        switch (m_method)
                        {
                            // The ATA pass-through is tried first. If it fails, the code waits
                            // 3000 ms and reads the same disk through smartctl, whose result then
                            // decides the outcome.
                            case METHOD_GETSMARTINFO.ATACOM:    //ATACOM
                                bQuerySmart = ATAQuerySMARTData(_detail, ref SMARTDataBuffer, ref RetSmartInfo);
                                Log.w("[***][Bug49270][SMARTInfoQueue] GetSMARTDATA(): ATAQuerySMARTData fun returns => bQuerySmart = " + bQuerySmart.ToString());
                                if (bQuerySmart == false)
                                {
                                    Log.w("[***][Bug49270][SMARTInfoQueue] GetSMARTDATA(): => Retry! Call SMARTMonToolReadSmartInfo fun!!");
                                    Thread.Sleep(3000);
                                    bQuerySmart = SMARTMonToolReadSmartInfo(_detail, ref SMARTDataBuffer, ref RetSmartInfo);
                                    Log.w("[***][Bug49270][SMARTInfoQueue] GetSMARTDATA(): => bQuerySmart = " + bQuerySmart.ToString());
                                }
                                break;

                            case METHOD_GETSMARTINFO.SMARTMONTOOL:  //SmartMonTool
                                // The forced smartctl method passes bGetInfo as false.
                                // ParserSmartctlResult returns the same value either way.
                                bQuerySmart = SMARTMonToolReadSmartInfo(_detail, ref SMARTDataBuffer, ref RetSmartInfo);
                                Log.w("[SMARTInfoQueue] GetSMARTDATA(): => bQuerySmart = " + bQuerySmart.ToString());
                                break;
                            // The forced NVMe method uses the standard health query with the disk
                            // number for every disk. It never uses the component-number or
                            // alternate query variants chosen by drive type below.
                            case METHOD_GETSMARTINFO.NVMECOM:   //NVME
                                bQuerySmart = NVMEQuerySMARTData(_detail, ref RetSmartInfo);
                                break;
                            default:
                                break;
                        }
                    }
                }
                else
                {
                    // Routing by drive type for the default method. For the smartctl and ATA
                    // cases, SMARTMonToolEnableSMART must report success first; otherwise the disk
                    // reports false without any read being tried.
                    switch (enumHDDType)
                    {
                        case HDDDriveType.PATA:
                        case HDDDriveType.SATA:
                            if (SMARTMonToolEnableSMART(_detail))
                            {
                                // When m_IsATACmdSuccessful is false, the ATA pass-through is
                                // skipped and smartctl is used directly. Otherwise ATA is tried
                                // first, with the same three-second smartctl fallback as the
                                // ATACOM method.
                                if (_detail.m_IsATACmdSuccessful == false)
                                {
                                    bQuerySmart = SMARTMonToolReadSmartInfo(_detail, ref SMARTDataBuffer, ref RetSmartInfo);
                                }
                                else
                                {

                                    bQuerySmart = ATAQuerySMARTData(_detail, ref SMARTDataBuffer, ref RetSmartInfo);
                                    Log.w("[***][Bug49270][SMARTInfoQueue] GetSMARTDATA(): ATAQuerySMARTData fun returns => bQuerySmart = " + bQuerySmart.ToString());
                                    if (bQuerySmart == false)
                                    {
                                        Log.w("[***][Bug49270][SMARTInfoQueue] GetSMARTDATA(): => Retry! Call SMARTMonToolReadSmartInfo fun!!");
                                        Thread.Sleep(3000);
                                        bQuerySmart = SMARTMonToolReadSmartInfo(_detail, ref SMARTDataBuffer, ref RetSmartInfo);
                                        Log.w("[***][Bug49270][SMARTInfoQueue] GetSMARTDATA(): => bQuerySmart = " + bQuerySmart.ToString());
                                    }
                                }

                            }
                            break;
                        // The _MTOOL RAID types are not listed in either smartctl helper's switch.
                        // They fall into the default device form "/dev/csmi0,n" with the disk
                        // number.
                        case HDDDriveType.RAID_SATA_MTOOL:
                        case HDDDriveType.RAID_PATA_MTOOL:
                            if (SMARTMonToolEnableSMART(_detail))
                            {
                                bQuerySmart = SMARTMonToolReadSmartInfo(_detail, ref SMARTDataBuffer, ref RetSmartInfo);
                            }
                            break;
                        case HDDDriveType.USB_HDD:
                        case HDDDriveType.USB_SSD:
                            // USB types return false here without running any tool. DoWork already
                            // filters them out before calling this method.
                            return false;
                        // SAS, FCAL and the SCSI types are read only through smartctl. The SCSI
                        // types use the device text stored on the disk in m_sCmdSmartctl.
                        case HDDDriveType.SAS:
                        case HDDDriveType.FCAL:
                            if (SMARTMonToolEnableSMART(_detail))
                            {
                                bQuerySmart = SMARTMonToolReadSmartInfo(_detail, ref SMARTDataBuffer, ref RetSmartInfo);
                            }
                            break;
                        case HDDDriveType.SCSI_HDD:
                        case HDDDriveType.SCSI_CDROM:
                            if (SMARTMonToolEnableSMART(_detail))
                            {
                                bQuerySmart = SMARTMonToolReadSmartInfo(_detail, ref SMARTDataBuffer, ref RetSmartInfo);
                            }
                            break;
                        // NVMe disks skip smartctl entirely. If the flag tested below is true, the
                        // query uses the alternate query method with m_iRAIDCompNumber as the
                        // drive number. Otherwise the plain health query uses m_iDiskDriveNumber.
                        case HDDDriveType.NVME_M2:  //NVMe PCIe
                        case HDDDriveType.NVME_U2:  //NVMe PCIe
                            //Intel RST
                            if (_detail.m_IsIntelRSTCmdSuccessful == true)
                            {
                                bQuerySmart = NVMEQuerySMARTData(_detail, ref RetSmartInfo, "IntelRSTNVMe");
                            }
                            else
                            {
                                bQuerySmart = NVMEQuerySMARTData(_detail, ref RetSmartInfo);
                            }
                            break;
                        // RAID-member NVMe disks need ADUtils' driver-support check to pass. If it
                        // fails, nothing is queried and the disk reports false.
                        case HDDDriveType.RAID_NVME_M2: //PCIe NVMe combine with RAID
                        case HDDDriveType.RAID_NVME_U2: //PCIe NVMe combine with RAID
                            //NVMe over Intel SRT driver
                            if (ADUtils.CheckIntelRstDriverSupport())
                            {
                                bQuerySmart = NVMEQuerySMARTData(_detail, ref RetSmartInfo, "raidnvme");
                            }
                            else
                            {
                                Log.w("[SMARTInformation]GetSMARTDATA(): Intel(R) Rapid Storage driver cannot support.");
                            }

                            break;
                        // This type needs both ADUtils' driver-support check and the disk's flag.
                        // It uses the same alternate query as the RAID case, but with the disk
                        // number instead of the component number.
                        case HDDDriveType.OPTANE_SSD:
                            if (ADUtils.CheckIntelRstDriverSupport() && _detail.m_IsIntelRSTCmdSuccessful)
                            {
                                bQuerySmart = NVMEQuerySMARTData(_detail, ref RetSmartInfo, "optanenvme");
                            }
                            else
                            {
                                Log.w("[SMARTInformation]GetSMARTDATA(): Intel(R) Rapid Storage driver cannot support.");
                            }
                            break;
                        // Every other type, including RAID_SATA and RAID_PATA, goes through
                        // smartctl with bGetInfo set. RAID_SATA and RAID_PATA get the
                        // "/dev/csmiN,M" form with disk and component numbers.
                        default://By Smart mon tool
                            if (SMARTMonToolEnableSMART(_detail))
                            {
                                bQuerySmart = SMARTMonToolReadSmartInfo(_detail, ref SMARTDataBuffer, ref RetSmartInfo, true);
                            }
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions from any path are caught here, so one disk does not stop the loop in
                // DoWork. bQuerySmart keeps whatever value it held when the exception occurred.
                Log.i("[SMARTInformation]GetSMARTDATA():  Exception => " + ex.ToString());
            }

            #endregion

            Log.w("[SMARTInfoQueue] GetSMARTDATA(): => bQuerySmart = " + bQuerySmart.ToString());
            return bQuerySmart;
        }

        /// <summary>
        /// Kills the running smartctl process for drive types read through smartctl and returns
        /// whether that succeeded. PATA and SATA return false without stopping anything, and the
        /// USB types return false at once. StopWork does not go through this method; it calls
        /// StopSMARTMonToolReadSmartInfo directly.
        /// </summary>
        public bool StopGetSMARTData(HDDDriveType enumHDDType)
        {
            bool bResult = false;
            #region Try to get smart info
            try
            {
                byte[] SMARTDataBuffer = new byte[512];

                switch (enumHDDType)
                {
                    case HDDDriveType.RAID_PATA_MTOOL:
                    case HDDDriveType.RAID_SATA_MTOOL:
                        bResult = StopSMARTMonToolReadSmartInfo();
                        break;
                    case HDDDriveType.USB_HDD:
                    case HDDDriveType.USB_SSD:
                        //devFile is not "/dev/sdX"                        
                        return false;
                    case HDDDriveType.SAS:
                    case HDDDriveType.FCAL:
                        bResult = StopSMARTMonToolReadSmartInfo();
                        break;
                    case HDDDriveType.SCSI_HDD:
                    case HDDDriveType.SCSI_CDROM:
                        bResult = StopSMARTMonToolReadSmartInfo();
                        break;
                    case HDDDriveType.PATA:
                    case HDDDriveType.SATA:
                        break;
                    default:
                        bResult = StopSMARTMonToolReadSmartInfo();
                        break;

                }
            }
            catch (Exception ex)
            {
                Log.i("[SMARTInformation]GetSMARTDATA():  Exception => " + ex.ToString());
            }

            #endregion

            return bResult;
        }
        /// <summary>
        /// Reads the NVMe health log through the NVME helper and adds 19 numbered entries, 1 to
        /// 0x13, to the caller's SMARTInfo, setting IsOK from the warning bits. Unlike the ATA and
        /// smartctl readers, it does not replace RetSMARTInfo. A null disk or a failed query
        /// returns false with nothing added.
        /// </summary>
        bool NVMEQuerySMARTData(DiskDriveDetail _detail, ref SMARTInfo RetSMARTInfo, string option = "normal")
        {
            // The starting value is never the result for a non-null disk, because every branch
            // below overwrites it with the query's return value.
            bool retres = true;
            if (_detail != null)
            {
                // The disk number is the default. The "raidnvme" option and its companion option
                // replace it with the component number.
                int driveNumber = _detail.m_iDiskDriveNumber;

                NVME.NVME_HEALTH_INFO_LOG SMARTData = new NVME.NVME_HEALTH_INFO_LOG();
                NVME nvmeDrive = new NVME();
                int outstatus = 0;
                // "normal" and any unrecognised option both use the standard health query with the
                // disk number. "optanenvme" keeps the disk number but uses the same alternate
                // query as the component-number options.
                if (option == "normal")
                {
                    retres = nvmeDrive.QueryHealthInfo(driveNumber, ref SMARTData, ref outstatus);
                }
                else if (option == "raidnvme" || option == "IntelRSTNVMe")
                {
                    driveNumber = _detail.m_iRAIDCompNumber;
                    retres = nvmeDrive.QueryIntelRstNvmeSMART(driveNumber, ref SMARTData, ref outstatus);
                }
                else if (option == "optanenvme")
                {
                    retres = nvmeDrive.QueryIntelRstNvmeSMART(driveNumber, ref SMARTData, ref outstatus);
                }
                else
                {
                    retres = nvmeDrive.QueryHealthInfo(driveNumber, ref SMARTData, ref outstatus);
                }


                // Entry numbers start at 1 and go up once per entry. Both the attribute key and
                // the hex prefix in each label come from this counter, so reordering the blocks
                // renumbers the entries.
                int iAttNumber = 0x0001;
                if (retres == true)
                {
                    /*** NVME SPEC 1.3 Critical Warning ***/
                    RetSMARTInfo.IsOK = SMARTStatus.RET_SUCCESS;
                    Data tmp = new Data("(" + iAttNumber.ToString("X") + ") " + NVME_SMARTATTNAME_CRITICALWARNING_AVAILABLE_SPARE_LOW);
                    RetSMARTInfo.Attributes.Add(iAttNumber, tmp);
                    if (nvmeDrive.isWarningAvailableSpareLow(SMARTData))
                    {
                        RetSMARTInfo.IsOK = SMARTStatus.RET_FAIL;
                    }
                    // One warning bit drives all three fields: raw 1 or 0, text "1" or "0", and
                    // status "Error" or "OK".
                    tmp.m_RawData = (nvmeDrive.isWarningAvailableSpareLow(SMARTData) ? 1 : 0);
                    tmp.m_Data = (nvmeDrive.isWarningAvailableSpareLow(SMARTData) ? "1" : "0");
                    tmp.m_IsOK = (nvmeDrive.isWarningAvailableSpareLow(SMARTData) ? "Error" : "OK");
                    tmp.m_Current = -1;//-1 is fine here.
                    // Every NVMe entry sets current, worst and threshold to -1. Its status
                    // therefore comes only from m_IsOK and never from a threshold comparison.
                    tmp.m_Worst = -1;
                    tmp.m_Threshold = -1;
                    tmp.m_IsInData = true;

                    iAttNumber++;
                    tmp = new Data("(" + iAttNumber.ToString("X") + ") " + NVME_SMARTATTNAME_CRITICALWARNING_TEMPERATURE_EXCEED_THRESHOLD);
                    RetSMARTInfo.Attributes.Add(iAttNumber, tmp);
                    // Temperature over threshold is only a warning. The check is skipped when an
                    // earlier block has already failed the drive.
                    if (nvmeDrive.isWarningTemperatureThreshold(SMARTData) && RetSMARTInfo.IsOK != SMARTStatus.RET_FAIL)
                    {
                        RetSMARTInfo.IsOK = SMARTStatus.RET_WARNING;
                    }
                    tmp.m_RawData = (nvmeDrive.isWarningTemperatureThreshold(SMARTData) ? 1 : 0);
                    tmp.m_Data = (nvmeDrive.isWarningTemperatureThreshold(SMARTData) ? "1" : "0");
                    tmp.m_IsOK = (nvmeDrive.isWarningTemperatureThreshold(SMARTData) ? "Warning" : "OK");
                    tmp.m_Current = -1;//-1 is fine here.
                    tmp.m_Worst = -1;
                    tmp.m_Threshold = -1;
                    tmp.m_IsInData = true;

                    iAttNumber++;
                    tmp = new Data("(" + iAttNumber.ToString("X") + ") " + NVME_SMARTATTNAME_CRITICALWARNING_RELIABILITY_DEGRADED);
                    RetSMARTInfo.Attributes.Add(iAttNumber, tmp);
                    if (nvmeDrive.isWarningReliabilityDegraded(SMARTData))
                    {
                        RetSMARTInfo.IsOK = SMARTStatus.RET_FAIL;
                    }
                    tmp.m_RawData = (nvmeDrive.isWarningReliabilityDegraded(SMARTData) ? 1 : 0);
                    tmp.m_Data = (nvmeDrive.isWarningReliabilityDegraded(SMARTData) ? "1" : "0");
                    tmp.m_IsOK = (nvmeDrive.isWarningReliabilityDegraded(SMARTData) ? "Error" : "OK");
                    tmp.m_Current = -1;//-1 is fine here.
                    tmp.m_Worst = -1;
                    tmp.m_Threshold = -1;
                    tmp.m_IsInData = true;

                    iAttNumber++;
                    tmp = new Data("(" + iAttNumber.ToString("X") + ") " + NVME_SMARTATTNAME_CRITICALWARNING_READ_ONLY);
                    RetSMARTInfo.Attributes.Add(iAttNumber, tmp);
                    if (nvmeDrive.isWarningReadOnly(SMARTData))
                    {
                        RetSMARTInfo.IsOK = SMARTStatus.RET_FAIL;
                    }
                    tmp.m_RawData = (nvmeDrive.isWarningReadOnly(SMARTData) ? 1 : 0);
                    tmp.m_Data = (nvmeDrive.isWarningReadOnly(SMARTData) ? "1" : "0");
                    tmp.m_IsOK = (nvmeDrive.isWarningReadOnly(SMARTData) ? "Error" : "OK");
                    tmp.m_Current = -1;//-1 is fine here.
                    tmp.m_Worst = -1;
                    tmp.m_Threshold = -1;
                    tmp.m_IsInData = true;

                    iAttNumber++;
                    tmp = new Data("(" + iAttNumber.ToString("X") + ") " + NVME_SMARTATTNAME_CRITICALWARNING_VOLATILE_MEMORY_BACKUP_DEVICE_FAILED);
                    RetSMARTInfo.Attributes.Add(iAttNumber, tmp);
                    if (nvmeDrive.isWarningVolatileMemoryBackupDeviceFailed(SMARTData))
                    {
                        RetSMARTInfo.IsOK = SMARTStatus.RET_FAIL;
                    }
                    tmp.m_RawData = (nvmeDrive.isWarningVolatileMemoryBackupDeviceFailed(SMARTData) ? 1 : 0);
                    tmp.m_Data = (nvmeDrive.isWarningVolatileMemoryBackupDeviceFailed(SMARTData) ? "1" : "0");
                    tmp.m_IsOK = (nvmeDrive.isWarningVolatileMemoryBackupDeviceFailed(SMARTData) ? "Error" : "OK");
                    tmp.m_Current = -1;//-1 is fine here.
                    tmp.m_Worst = -1;
                    tmp.m_Threshold = -1;
                    tmp.m_IsInData = true;

                    iAttNumber++;
                    tmp = new Data("(" + iAttNumber.ToString("X") + ") " + NVME_SMARTATTNAME_TEMPERATURE);
                    RetSMARTInfo.Attributes.Add(iAttNumber, tmp);
                    if (nvmeDrive.isWarningTemperatureThreshold(SMARTData) && RetSMARTInfo.IsOK != SMARTStatus.RET_FAIL)
                    {
                        RetSMARTInfo.IsOK = SMARTStatus.RET_WARNING;
                    }
                    // The two temperature bytes are read little-endian and treated as Kelvin. For
                    // example, bytes 0x36, 0x01 give 310, which is stored as about 36.85. m_Data
                    // holds the same number as text in the current culture's format.
                    tmp.m_RawData = BitConverter.ToUInt16(SMARTData.Temperature, 0) - 273.15;
                    tmp.m_Data = (BitConverter.ToUInt16(SMARTData.Temperature, 0) - 273.15).ToString();
                    tmp.m_IsOK = (nvmeDrive.isWarningTemperatureThreshold(SMARTData) ? "Warning" : "OK");
                    tmp.m_Current = -1;//-1 is fine here.
                    tmp.m_Worst = -1;
                    tmp.m_Threshold = -1;
                    tmp.m_IsInData = true;

                    iAttNumber++;
                    tmp = new Data("(" + iAttNumber.ToString("X") + ") " + NVME_SMARTATTNAME_AVAILABLE_SPARE);
                    RetSMARTInfo.Attributes.Add(iAttNumber, tmp);
                    // Entries 7 and 8 reuse the spare-low warning bit for both their status and
                    // the fail verdict. The numbers stored are the raw spare and threshold bytes,
                    // and they are not compared with each other here.
                    if (nvmeDrive.isWarningAvailableSpareLow(SMARTData))
                    {
                        RetSMARTInfo.IsOK = SMARTStatus.RET_FAIL;
                    }
                    tmp.m_RawData = SMARTData.AvailableSpare;
                    tmp.m_Data = SMARTData.AvailableSpare.ToString();
                    tmp.m_IsOK = (nvmeDrive.isWarningAvailableSpareLow(SMARTData) ? "Error" : "OK");
                    tmp.m_Current = -1;//-1 is fine here.
                    tmp.m_Worst = -1;
                    tmp.m_Threshold = -1;
                    tmp.m_IsInData = true;

                    iAttNumber++;
                    tmp = new Data("(" + iAttNumber.ToString("X") + ") " + NVME_SMARTATTNAME_AVAILABLE_SPARE_THRESHOLD);
                    RetSMARTInfo.Attributes.Add(iAttNumber, tmp);
                    if (nvmeDrive.isWarningAvailableSpareLow(SMARTData))
                    {
                        RetSMARTInfo.IsOK = SMARTStatus.RET_FAIL;
                    }
                    tmp.m_RawData = SMARTData.AvailableSpareThreshold;
                    tmp.m_Data = SMARTData.AvailableSpareThreshold.ToString();
                    tmp.m_IsOK = (nvmeDrive.isWarningAvailableSpareLow(SMARTData) ? "Error" : "OK");
                    tmp.m_Current = -1;//-1 is fine here.
                    tmp.m_Worst = -1;
                    tmp.m_Threshold = -1;
                    tmp.m_IsInData = true;

                    iAttNumber++;
                    tmp = new Data("(" + iAttNumber.ToString("X") + ") " + NVME_SMARTATTNAME_PERCENTAGE_USED);
                    RetSMARTInfo.Attributes.Add(iAttNumber, tmp);
                    // Percentage used is stored as read and always rated OK, so it never changes
                    // IsOK. The counters that follow are handled the same way.
                    tmp.m_RawData = SMARTData.PercentageUsed;
                    tmp.m_Data = SMARTData.PercentageUsed.ToString();
                    tmp.m_IsOK = "OK";
                    tmp.m_Current = -1;//-1 is fine here.
                    tmp.m_Worst = -1;
                    tmp.m_Threshold = -1;
                    tmp.m_IsInData = true;

                    iAttNumber++;
                    tmp = new Data("(" + iAttNumber.ToString("X") + ") " + NVME_SMARTATTNAME_DATA_UNIT_READ);
                    RetSMARTInfo.Attributes.Add(iAttNumber, tmp);
                    // The 16-byte counters are read as their low eight bytes, in little-endian
                    // order. Bytes 0x70, 0x11 and 0x01, for example, give 70000.
                    tmp.m_RawData = BitConverter.ToUInt64(SMARTData.DataUnitRead, 0);

                    tmp.m_Data = BitConverter.ToUInt64(SMARTData.DataUnitRead, 0).ToString();
                    tmp.m_IsOK = "OK";
                    tmp.m_Current = -1;//-1 is fine here.
                    tmp.m_Worst = -1;
                    tmp.m_Threshold = -1;
                    tmp.m_IsInData = true;

                    iAttNumber++;
                    tmp = new Data("(" + iAttNumber.ToString("X") + ") " + NVME_SMARTATTNAME_DATA_UNIT_WRITTEN);
                    RetSMARTInfo.Attributes.Add(iAttNumber, tmp);
                    tmp.m_RawData = BitConverter.ToUInt64(SMARTData.DataUnitWritten, 0);
                    tmp.m_Data = BitConverter.ToUInt64(SMARTData.DataUnitWritten, 0).ToString();
                    tmp.m_IsOK = "OK";
                    tmp.m_Current = -1;//-1 is fine here.
                    tmp.m_Worst = -1;
                    tmp.m_Threshold = -1;
                    tmp.m_IsInData = true;

                    iAttNumber++;
                    tmp = new Data("(" + iAttNumber.ToString("X") + ") " + NVME_SMARTATTNAME_HOST_READ_COMMAND);
                    RetSMARTInfo.Attributes.Add(iAttNumber, tmp);
                    tmp.m_RawData = BitConverter.ToUInt64(SMARTData.HostReadCommands, 0);
                    tmp.m_Data = BitConverter.ToUInt64(SMARTData.HostReadCommands, 0).ToString();
                    tmp.m_IsOK = "OK";
                    tmp.m_Current = -1;//-1 is fine here.
                    tmp.m_Worst = -1;
                    tmp.m_Threshold = -1;
                    tmp.m_IsInData = true;

                    iAttNumber++;
                    tmp = new Data("(" + iAttNumber.ToString("X") + ") " + NVME_SMARTATTNAME_HOST_WRITE_COMMAND);
                    RetSMARTInfo.Attributes.Add(iAttNumber, tmp);
                    tmp.m_RawData = BitConverter.ToUInt64(SMARTData.HostWrittenCommands, 0);
                    tmp.m_Data = BitConverter.ToUInt64(SMARTData.HostWrittenCommands, 0).ToString();
                    tmp.m_IsOK = "OK";
                    tmp.m_Current = -1;//-1 is fine here.
                    tmp.m_Worst = -1;
                    tmp.m_Threshold = -1;
                    tmp.m_IsInData = true;

                    iAttNumber++;
                    tmp = new Data("(" + iAttNumber.ToString("X") + ") " + NVME_SMARTATTNAME_CONTROLLER_BUSY_TIME);
                    RetSMARTInfo.Attributes.Add(iAttNumber, tmp);
                    tmp.m_RawData = BitConverter.ToUInt64(SMARTData.ControllerBusyTime, 0);
                    tmp.m_Data = BitConverter.ToUInt64(SMARTData.ControllerBusyTime, 0).ToString();
                    tmp.m_IsOK = "OK";
                    tmp.m_Current = -1;//-1 is fine here.
                    tmp.m_Worst = -1;
                    tmp.m_Threshold = -1;
                    tmp.m_IsInData = true;

                    iAttNumber++;
                    tmp = new Data("(" + iAttNumber.ToString("X") + ") " + NVME_SMARTATTNAME_POWER_CYCLE);
                    RetSMARTInfo.Attributes.Add(iAttNumber, tmp);
                    tmp.m_RawData = BitConverter.ToUInt64(SMARTData.PowerCycle, 0);
                    tmp.m_Data = BitConverter.ToUInt64(SMARTData.PowerCycle, 0).ToString();
                    tmp.m_IsOK = "OK";
                    tmp.m_Current = -1;//-1 is fine here.
                    tmp.m_Worst = -1;
                    tmp.m_Threshold = -1;
                    tmp.m_IsInData = true;

                    iAttNumber++;
                    tmp = new Data("(" + iAttNumber.ToString("X") + ") " + NVME_SMARTATTNAME_POWERON_HOURS);
                    RetSMARTInfo.Attributes.Add(iAttNumber, tmp);
                    tmp.m_RawData = BitConverter.ToUInt64(SMARTData.PowerOnHours, 0);
                    tmp.m_Data = BitConverter.ToUInt64(SMARTData.PowerOnHours, 0).ToString();
                    tmp.m_IsOK = "OK";
                    tmp.m_Current = -1;//-1 is fine here.
                    tmp.m_Worst = -1;
                    tmp.m_Threshold = -1;
                    tmp.m_IsInData = true;

                    iAttNumber++;
                    tmp = new Data("(" + iAttNumber.ToString("X") + ") " + NVME_SMARTATTNAME_UNSAFE_SHUTDOWNS);
                    RetSMARTInfo.Attributes.Add(iAttNumber, tmp);
                    tmp.m_RawData = BitConverter.ToUInt64(SMARTData.UnsafeShutdowns, 0);
                    tmp.m_Data = BitConverter.ToUInt64(SMARTData.UnsafeShutdowns, 0).ToString();
                    tmp.m_IsOK = "OK";
                    tmp.m_Current = -1;//-1 is fine here.
                    tmp.m_Worst = -1;
                    tmp.m_Threshold = -1;
                    tmp.m_IsInData = true;

                    iAttNumber++;
                    tmp = new Data("(" + iAttNumber.ToString("X") + ") " + NVME_SMARTATTNAME_MEDIAERRORS);
                    RetSMARTInfo.Attributes.Add(iAttNumber, tmp);
                    tmp.m_RawData = BitConverter.ToUInt64(SMARTData.MediaErrors, 0);
                    tmp.m_Data = BitConverter.ToUInt64(SMARTData.MediaErrors, 0).ToString();
                    tmp.m_IsOK = "OK";
                    tmp.m_Current = -1;//-1 is fine here.
                    tmp.m_Worst = -1;
                    tmp.m_Threshold = -1;
                    tmp.m_IsInData = true;

                    iAttNumber++;
                    tmp = new Data("(" + iAttNumber.ToString("X") + ") " + NVME_SMARTATTNAME_ERRORINFO_LOGENTRYCOUNT);
                    RetSMARTInfo.Attributes.Add(iAttNumber, tmp);
                    tmp.m_RawData = BitConverter.ToUInt64(SMARTData.ErrorInfoLogEntryCount, 0);
                    tmp.m_Data = BitConverter.ToUInt64(SMARTData.ErrorInfoLogEntryCount, 0).ToString();
                    tmp.m_IsOK = "OK";
                    tmp.m_Current = -1;//-1 is fine here.
                    tmp.m_Worst = -1;
                    tmp.m_Threshold = -1;
                    tmp.m_IsInData = true;

                    iAttNumber++;
                }
                else
                {
                    // The outstatus filled in by the query is logged as the error code, and no
                    // entries are added.
                    retres = false;
                    Log.e("[SMARTInfoQueue] Get NVME SMART fail due to Error = " + outstatus);
                }
            }
            else
            {
                Log.i("[SMARTInfoQueue] Get NVME SMART fail due to null parameter.");
                retres = false;
            }

            Log.i("[SMARTInfoQueue] Get NVME SMART HEALTH success? " + retres);
            return retres;
        }


        /// <summary>
        /// Opens the device named by m_DiskDeviceID and reads SMART data, then thresholds, through
        /// the native pass-through. It rebuilds RetSMARTInfo from scratch. The data pass adds one
        /// entry per known nonzero attribute id, and the threshold pass rates each entry and sets
        /// IsOK. The result is true only when both native reads succeed; errors in single entries
        /// are logged and skipped.
        /// </summary>
        bool ATAQuerySMARTData(DiskDriveDetail _detail, ref byte[] SMARTDataBuffer, ref SMARTInfo RetSMARTInfo)
        {
            bool boolResult = false;
            // The caller's object is replaced, so any model or serial set before the call is lost.
            // DoWork sets those after the call returns.
            RetSMARTInfo = new SMARTInfo();
            bool bSuccessGetSmartInfo = false;
            try
            {
                HDDDriveType _driveType = _detail.driveType;
                string deviceid = _detail.m_DiskDeviceID;
                int iDriveNumber = _detail.m_iDiskDriveNumber;
                string Manufacturer = _detail.m_Manufacturer;
                string ModelName = _detail.m_ModelName;
                string Firmware = _detail.m_FirmwareVer;

                Log.d("[SMARTInfoQueueElem] ATAQuerySMARTData(): Start to get Device SMART Data (ATA) for => " + deviceid);
                // The device is opened for existing-device access with shared read and write. The
                // handle is closed after both reads in the success branch.
                IntPtr hDrive = Win32Wrapper.CreateFile(deviceid, /*GENERIC_WRITE | GENERIC_READ*/
                                            -1073741824,
                                            /*FILE_SHARE_READ | FILE_SHARE_WRITE*/ 3,
                                            IntPtr.Zero,
                                            /*OPEN_EXISTING*/ 3,
                                            4,
                                            IntPtr.Zero);
                // -1 is the invalid-handle result. In that case nothing is read and false is
                // returned.
                if (hDrive.ToInt32() != -1)
                {
                    ulong dwSize = 0;
                    byte bIDDrive;
                    // Convert.ToByte throws for drive numbers above 255 or below 0. The outer
                    // catch then logs the exception and returns false.
                    bIDDrive = Convert.ToByte(iDriveNumber);

                    // dwSize receives the native error value. It is logged on failure and reset
                    // before the threshold read.
                    boolResult = ATAGetSMARTRevDriveData(hDrive, ref bIDDrive, SMARTDataBuffer, ref dwSize);

                    if (boolResult == false)
                    {
                        Log.d("[SMARTInfoQueueElem] ATAQuerySMARTData(): Run ATA Command Failed to get smart data! Error code: " + dwSize);

                    }
                    else
                    {
                        Log.d("[SMARTInfoQueueElem] ATAQuerySMARTData(): Run ATA Command Successfully ! Get Device SMART Data.");

                        boolResult = true;
                        DbgMsg.DumpBinaryLengthOnly(SMARTDataBuffer, (UInt32)SMARTDataBuffer.Length, "[SMARTInfoQueueElem] ATAQuerySMARTData(): SMART Information");
                        Log.d("[SMARTInfoQueueElem] ATAQuerySMARTData(): SMARTDataBuffer[367] = " + SMARTDataBuffer[367]);

                        // The 30 entries of 12 bytes start at offset 2. For entry i=2, the id is
                        // at byte 26, the tested flag byte at 28, current at 29, worst at 30, and
                        // the raw bytes at 31 to 36. The last entry, i=29, ends at byte 360,
                        // inside the 512-byte buffer.
                        for (int i = 0; i < 30; i++)
                        {
                            try
                            {
                                int iAttributeId = SMARTDataBuffer[i * 12 + 2];
                                // Bit 0 of the byte at offset +4 sets the entry's starting status:
                                // set gives "Error", clear gives "OK". The threshold pass may
                                // overwrite it.
                                bool bWarranty = (SMARTDataBuffer[i * 12 + 4 + 0] & 1) == 1;
                                int iCurrent = SMARTDataBuffer[i * 12 + 5 + 0];
                                int iWorst = SMARTDataBuffer[i * 12 + 6 + 0];
                                // Id 0 marks an unused slot and is skipped before any name lookup
                                // or raw decoding.
                                if (iAttributeId == 0)
                                {
                                    continue;
                                }
                                String sAttName = String.Empty;
                                // Ids that GetAttName does not recognise for this manufacturer,
                                // type, model and firmware are not added to the attributes. Their
                                // raw value is still decoded into a Data object, which is then
                                // dropped.
                                bool bGetName = SMARTInfo.GetAttName(iAttributeId, Manufacturer, _driveType, ModelName, Firmware, out sAttName);
                                Data dataTmp = new Data("(" + iAttributeId.ToString("X") + ") " + sAttName);
                                if (bGetName)
                                {

                                    // The entry is added before its fields are filled. Data is a
                                    // class instance here, so the assignments below and in the
                                    // threshold pass still reach RetSMARTInfo.
                                    RetSMARTInfo.Attributes.Add(iAttributeId, dataTmp);
                                    dataTmp.m_Current = iCurrent;
                                    dataTmp.m_Worst = iWorst;
                                    dataTmp.m_IsOK = (bWarranty == false) ? "OK" : "Error";
                                    dataTmp.m_IsInData = true;
                                    if (!bSuccessGetSmartInfo)
                                    {
                                        // At least one nonzero current or worst value marks the
                                        // data as real. All-zero data is only logged, and the read
                                        // still returns true.
                                        if ((dataTmp.m_Current > 0) || (dataTmp.m_Worst > 0))
                                        {
                                            bSuccessGetSmartInfo = true;
                                        }
                                    }

                                }

                                try
                                {
                                    double dNumData = 0;
                                    string sStrData = string.Empty;

                                    // The six raw bytes are copied into the low bytes of an 8-byte
                                    // array, and the top two bytes stay zero.
                                    byte[] strBytes = new byte[] { 0, 0, 0, 0, 0, 0, 0, 0 };
                                    strBytes[7] = 0;
                                    strBytes[6] = 0;
                                    strBytes[5] = SMARTDataBuffer[i * 12 + 7 + 5];
                                    strBytes[4] = SMARTDataBuffer[i * 12 + 7 + 4];
                                    strBytes[3] = SMARTDataBuffer[i * 12 + 7 + 3];
                                    strBytes[2] = SMARTDataBuffer[i * 12 + 7 + 2];
                                    strBytes[1] = SMARTDataBuffer[i * 12 + 7 + 1];
                                    strBytes[0] = SMARTDataBuffer[i * 12 + 7 + 0];
                                    // GetRAWData turns the eight bytes into a number and a display
                                    // string for this id. If it throws, the entry stays in the
                                    // attributes without raw values.
                                    RetSMARTInfo.GetRAWData(iAttributeId, strBytes, out dNumData, out sStrData);
                                    dataTmp.m_RawData = dNumData;
                                    dataTmp.m_Data = sStrData;
                                }
                                catch (Exception ex)
                                {
                                    Log.e("[SMARTInfoQueueElem]ATAQuerySMARTData():  Exception on parsing RAW value of attribute => " + ex.ToString());
                                }

                            }
                            catch (Exception ex)
                            {
                                Log.e("[SMARTInfoQueueElem]ATAQuerySMARTData():  Exception on parsing attribute value => " + ex.ToString());
                            }

                        }
                        // This check only writes a log line. It changes neither IsOK nor the
                        // return value.
                        if (!bSuccessGetSmartInfo)
                        {
                            Log.i("[SMARTInfoQueueElem] ATAQuerySMARTData(): all current and worst value are zero, its invalid data.");
                        }
                    }

                    #region GetSMART2
                    // dwSize is reused as the error output of the threshold read.
                    dwSize = 0;


                    // The threshold read writes into the same buffer, so the data values must
                    // already have been copied into RetSMARTInfo above. Threshold entries use the
                    // same 12-byte stride, with the id at +2 and the threshold at +3.
                    // Without the data there is nothing to rate, so a failed data read stays a failure.
                    boolResult = boolResult && ATAGetSMARTRevDriveThreshold(hDrive, ref bIDDrive, SMARTDataBuffer, ref dwSize);


                    if (boolResult == false)
                    {
                        Log.d("[SMARTInfoQueueElem] ATAQuerySMARTData(): Run ATA Command Failed to get threshold! Error code: " + dwSize);
                    }
                    else
                    {
                        Log.d("[SMARTInfoQueueElem] ATAQuerySMARTData(): Run ATA Command Successfully ! Get Device SMART Data. ");

                        boolResult = true;
                        int TestSMARTInfoError = -1;
                        int TestSMARTInfoWarning = -1;
                        #region Test SMARTInfo Error
                        try
                        {
                            // Debug hook: if TestSMARTInfoError.txt in the current directory holds
                            // an integer, that attribute id is forced to Error below.
                            // TestSMARTInfoWarning.txt works the same way for Warning. Both reads
                            // share one try, so the warning file is read only when the error file
                            // was read and parsed.
                            TestSMARTInfoError = Convert.ToInt32(File.ReadAllText("TestSMARTInfoError.txt"));
                            Log.i("[ATA Query SmartInfo] found debug file TestSMARTInfoError.txt, content = " + TestSMARTInfoError);

                            TestSMARTInfoWarning = Convert.ToInt32(File.ReadAllText("TestSMARTInfoWarning.txt"));
                            Log.i("[ATA Query SmartInfo] found debug file TestSMARTInfoWarning.txt, content = " + TestSMARTInfoWarning);
                        }
                        catch (Exception)
                        {
                            Log.e("[ATA Query SmartInfo]  Cannot read the debug value of TestSMARTInfoError.txt, skip debugging mode ");
                        }
                        #endregion

                        // IsOK is set only in this branch, so it reflects the thresholds only when
                        // both native reads succeeded.
                        RetSMARTInfo.IsOK = SMARTStatus.RET_SUCCESS;
                        for (int i = 0; i < 30; i++)
                        {
                            try
                            {
                                int iAttributeId = SMARTDataBuffer[i * 12 + 2];
                                int iThreshold = SMARTDataBuffer[i * 12 + 3];
                                if (iAttributeId == 0)
                                {
                                    continue;
                                }
                                // This throws KeyNotFoundException when the data pass did not add
                                // this id. The per-entry catch then logs it and the attribute
                                // gets no threshold.
                                Data dataTmp = RetSMARTInfo.Attributes[iAttributeId];
                                dataTmp.m_Threshold = iThreshold;
                                // Worked example with threshold 95: current 100 and worst 98 give
                                // OK; current 100 and worst 90 give Warning; current 90 gives
                                // Error. When current or worst equals the threshold, none of the
                                // three tests fires and the status from the data pass stays.
                                if (dataTmp.m_Current > dataTmp.m_Threshold && dataTmp.m_Worst > dataTmp.m_Threshold)
                                {
                                    dataTmp.m_IsOK = "OK";
                                }

                                if (dataTmp.m_Current > dataTmp.m_Threshold && dataTmp.m_Worst < dataTmp.m_Threshold)
                                {
                                    Log.i("[SMARTInfoQueueElem]ATAQuerySMARTData(): Attribute status is Warning => attribute id: " + dataTmp.m_Attribute.ToString() + ", current value: " + dataTmp.m_Current + ", worst value: " + dataTmp.m_Worst + ", threshold value: " + dataTmp.m_Threshold + ", attribute Raw value: " + dataTmp.m_RawData + ", attribute Raw value (string): " + dataTmp.m_Data + ", status: " + dataTmp.m_IsOK);
                                    // A warning does not lower a failure found on an earlier attribute.
                                    if (RetSMARTInfo.IsOK != SMARTStatus.RET_FAIL)
                                        RetSMARTInfo.IsOK = SMARTStatus.RET_WARNING;
                                    dataTmp.m_IsOK = "Warning";
                                }

                                // Current below threshold always fails the drive and replaces a
                                // warning. Later entries cannot lower the fail, because the
                                // warning paths check for it first.
                                if (dataTmp.m_Current < dataTmp.m_Threshold)
                                {
                                    Log.i("[SMARTInfoQueueElem]ATAQuerySMARTData(): Attribute status is Error => attribute id: " + dataTmp.m_Attribute.ToString() + ", current value: " + dataTmp.m_Current + ", worst value: " + dataTmp.m_Worst + ", threshold value: " + dataTmp.m_Threshold + ", attribute Raw value: " + dataTmp.m_RawData + ", attribute Raw value (string): " + dataTmp.m_Data + ", status: " + dataTmp.m_IsOK);
                                    RetSMARTInfo.IsOK = SMARTStatus.RET_FAIL;
                                    dataTmp.m_IsOK = "Error";
                                }

                                //TEST_SMARTINFO_ERROR
                                if (TestSMARTInfoError == iAttributeId)
                                {
                                    RetSMARTInfo.IsOK = SMARTStatus.RET_FAIL;
                                    dataTmp.m_IsOK = "Error";

                                }
                                else if (TestSMARTInfoWarning == iAttributeId)
                                {
                                    if (RetSMARTInfo.IsOK != SMARTStatus.RET_FAIL)
                                    {
                                        RetSMARTInfo.IsOK = SMARTStatus.RET_WARNING;
                                    }
                                    dataTmp.m_IsOK = "Warning";

                                }
                            }
                            catch (Exception ex)
                            {
                                Log.e("[SMARTInfoQueueElem]ATAQuerySMARTData():  Exception on parsing attribute value => " + ex.ToString());
                            }

                        }
                    }
                    #endregion

                    // The handle is released here, after both native reads have used it.
                    Win32Wrapper.CloseHandle(hDrive);
                }
                else
                {
                    Log.e("[SMARTInfoQueueElem] ATAQuerySMARTData(): Create Device File Failed !!");
                }

            }
            catch (Exception ex)
            {
                Log.e("[SMARTInfoQueueElem] ATAQuerySMARTData(): Error, Exception => " + ex.ToString());
                boolResult = false;
            }


            return boolResult;
        }

        /// <summary>
        /// Runs smartctl with "-s on" for the disk and reports whether its output confirms the
        /// enable. The device argument depends on the drive type. USB types return false and NVMe
        /// types return true before the process starts. Any exception leaves the output empty,
        /// which the parser turns into false.
        /// </summary>
        public bool SMARTMonToolEnableSMART(DiskDriveDetail _detail)
        {
            string strResult = string.Empty;
            HDDDriveType _driveType = _detail.driveType;
            int iDriveNumber = _detail.m_iDiskDriveNumber;
            int iHidePhyDiskNum = _detail.m_iRAIDCompNumber;

            try
            {
                Process pProcess = new Process();
                // Kept where StopWork looks, so that a hung "-s on" is ended too.
                pSMARTInfoProcess = pProcess;
                pProcess.StartInfo.UseShellExecute = false;
                pProcess.StartInfo.RedirectStandardOutput = true;
                // The tool is expected under the folder returned by GetInstallPath, which queries
                // the registry and may query WMI on every call.
                string sCmdPath = GetInstallPath() + "\\smartmontools\\bin\\smartctl.exe";
                Log.e("Robin " + sCmdPath);
                pProcess.StartInfo.FileName = sCmdPath;
                string strCommandLine = string.Empty;

                // Examples for disk number 2: SATA gives "/dev/pd2 -s on", and RAID_SATA with
                // component 1 gives "/dev/csmi2,1 -s on". SAS, FCAL and unlisted types give
                // "/dev/csmi0,2 -s on". The SCSI types use the disk's own m_sCmdSmartctl text.
                switch (_driveType)
                {
                    case HDDDriveType.PATA:  //PATA
                    case HDDDriveType.SATA:  //SATA
                        strCommandLine = string.Format("/dev/pd{0} -s on", iDriveNumber.ToString());
                        break;
                    case HDDDriveType.RAID_PATA:  //RAID PATA
                    case HDDDriveType.RAID_SATA:  //RAID SATA
                        //USING BRCM MERGE DISK FORMAT
                        strCommandLine = string.Format("/dev/csmi{0},{1} -s on", iDriveNumber.ToString(), iHidePhyDiskNum.ToString());
                        break;
                    case HDDDriveType.USB_HDD:  //USB DISK, Sata or PATA
                    case HDDDriveType.USB_SSD:
                        //devFile is not /dev/sdX
                        return false;
                    case HDDDriveType.SAS:  //SAS
                    case HDDDriveType.FCAL:  //FCAL
                        strCommandLine = string.Format("/dev/csmi{0},{1} -s on", "0", iDriveNumber);
                        break;
                    case HDDDriveType.SCSI_HDD:
                    case HDDDriveType.SCSI_CDROM:
                        strCommandLine = string.Format("{0} -s on", _detail.m_sCmdSmartctl);
                        break;
                    case HDDDriveType.NVME_M2:  //NVMe PCIe
                    case HDDDriveType.NVME_U2:  //NVMe PCIe
                    case HDDDriveType.RAID_NVME_M2:  //NVMe RAID
                    case HDDDriveType.RAID_NVME_U2:  //NVMe RAID
                    case HDDDriveType.OPTANE_SSD:  //Intel optane SSD
                        return true;
                    default:
                        strCommandLine = string.Format("/dev/csmi{0},{1} -s on", "0", iDriveNumber);
                        break;
                }

                pProcess.StartInfo.Arguments = strCommandLine;
                pProcess.StartInfo.UseShellExecute = false;
                pProcess.StartInfo.RedirectStandardOutput = true;
                pProcess.StartInfo.CreateNoWindow = true;
                pProcess.StartInfo.UseShellExecute = false;
                pProcess.StartInfo.RedirectStandardOutput = true;
                Log.e("[SMARTInfoQueue] pProcess.Start()");
                pProcess.Start();
                // The output is read to the end before WaitForExit, so the child cannot block on a
                // full output pipe. A hung tool also blocks here until StopWork kills it.
                strResult = pProcess.StandardOutput.ReadToEnd();
                Log.e("[SMARTInfoQueue] finish StandardOutput.ReadToEnd()");

                pProcess.WaitForExit();
            }
            catch (Exception ex)
            {
                Log.e("[SmartctlRaidComp] Start_FindRaidCompDisk(): Error, Exception => " + ex.ToString());
            }

            // The output is parsed even after an exception; the empty string then gives false.
            return ParserSmartctlEnableSMARTResult(strResult, iDriveNumber, iHidePhyDiskNum);
        }

        /// <summary>
        /// Splits the output on Environment.NewLine. Each line containing "SMART Enable" sets the
        /// result: true, unless that line also contains "failed". The last such line decides, so
        /// "SMART Enabled." gives true and "SMART Enable failed" gives false. Output without such a
        /// line, including empty output, gives false.
        /// </summary>
        bool ParserSmartctlEnableSMARTResult(string strResult, int iDriveNum, int iHidePhyDiskNum)
        {
            bool bRetRes = false;
            string[] strAry = strResult.Split(new[] { Environment.NewLine }, StringSplitOptions.None);
            for (int i = 0; i < strAry.Length; i++)
            {
                if (strAry[i].Contains("SMART Enable"))
                {
                    if (strAry[i].Contains("failed"))
                    {
                        bRetRes = false;
                    }
                    else
                        bRetRes = true;
                }
            }

            return bRetRes;
        }
        /// <summary>
        /// Ends and releases the last smartctl process that was started, and returns false only
        /// when that throws. The field is not cleared, so a later call repeats Kill and Close on
        /// the same object, and the InvalidOperationException from Kill is caught.
        /// </summary>
        public bool StopSMARTMonToolReadSmartInfo()
        {
            try
            {
                if (pSMARTInfoProcess != null)
                {

                    // A smartctl that still runs is ended, so DoWork, which waits for its output,
                    // goes on; then the component's resources are released.
                    try
                    {
                        pSMARTInfoProcess.Kill();
                    }
                    catch (InvalidOperationException)
                    {
                        // It has already ended, or never started.
                    }
                    pSMARTInfoProcess.Close();
                }
            }
            catch (Exception ex)
            {
                Log.e("[SMARTInformation] SMARTMonToolReadSmartInfo(): Exception ==> " + ex.ToString());
                Log.e("[SMARTInformation] SMARTMonToolReadSmartInfo(): Failed to stop the process ");
                if (pSMARTInfoProcess != null)
                    Log.e("[SMARTInformation] SMARTMonToolReadSmartInfo(): process id: " + pSMARTInfoProcess.Id);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Runs "smartctl -a" for the disk and passes the whole output to ParserSmartctlResult,
        /// which builds a new RetSMARTInfo and decides the result. The device argument follows the
        /// same per-type rules as the enable step. A start failure leaves the output empty, which
        /// the parser reads as having no attribute table, so the result is false.
        /// </summary>
        public bool SMARTMonToolReadSmartInfo(DiskDriveDetail _detail, ref byte[] SMARTDataBuffer, ref SMARTInfo RetSMARTInfo, bool bGetInfo = false)
        {
            string strResult = string.Empty;
            HDDDriveType _driveType = _detail.driveType;

            try
            {
                // The process is stored before it starts so StopWork can reach it. It replaces the
                // enable process stored earlier for the same disk.
                Process pProcess = new Process();
                pSMARTInfoProcess = pProcess;
                pProcess.StartInfo.UseShellExecute = false;
                pProcess.StartInfo.RedirectStandardOutput = true;

                string sCmdPath = GetInstallPath() + "\\smartmontools\\bin\\smartctl.exe";
                Log.e("Robin SMARTMonToolReadSmartInfo" + sCmdPath);
                pProcess.StartInfo.FileName = sCmdPath;
                string strCommandLine = string.Empty;

                switch (_driveType)
                {
                    case HDDDriveType.PATA:  //PATA
                    case HDDDriveType.SATA:  //SATA
                        // Examples for disk 3: SATA gives "/dev/pd3 -a", and RAID_SATA with
                        // component 0 gives "/dev/csmi3,0 -a". SAS, FCAL and unlisted types give
                        // "/dev/csmi0,3 -a". Unlike the enable step, NVMe types have no case of
                        // their own here and fall into the default form.
                        strCommandLine = string.Format("/dev/pd{0} -a", _detail.m_iDiskDriveNumber.ToString());
                        break;
                    case HDDDriveType.RAID_PATA:  //RAID PATA
                    case HDDDriveType.RAID_SATA:  //RAID SATA
                        strCommandLine = string.Format("/dev/csmi{0},{1} -a", _detail.m_iDiskDriveNumber.ToString(), _detail.m_iRAIDCompNumber.ToString());
                        break;
                    case HDDDriveType.USB_HDD:  //USB DISK, Sata or PATA
                    case HDDDriveType.USB_SSD:
                        //devFile is not /dev/sdX                        
                        return false;
                    case HDDDriveType.SAS:
                    case HDDDriveType.FCAL:
                        strCommandLine = string.Format("/dev/csmi{0},{1} -a", "0", _detail.m_iDiskDriveNumber);
                        break;
                    case HDDDriveType.SCSI_HDD:
                    case HDDDriveType.SCSI_CDROM:
                        strCommandLine = string.Format("{0} -a", _detail.m_sCmdSmartctl);
                        break;
                    default:
                        strCommandLine = string.Format("/dev/csmi{0},{1} -a", "0", _detail.m_iDiskDriveNumber);
                        break;
                }

                pProcess.StartInfo.Arguments = strCommandLine;
                Log.e("[SMARTInformation] SMARTMonToolReadSmartInfo(): Create a process to run smartctl.exe " + strCommandLine);
                pProcess.StartInfo.UseShellExecute = false;
                pProcess.StartInfo.RedirectStandardOutput = true;
                pProcess.StartInfo.CreateNoWindow = true;
                pProcess.Start();
                Log.e("[SMARTInfoQueue] pProcess.Start()");

                pProcess.StartInfo.UseShellExecute = false;
                pProcess.StartInfo.RedirectStandardOutput = true;
                // Blocks until smartctl closes its output. A kill from StopWork ends this wait
                // early.
                strResult = pProcess.StandardOutput.ReadToEnd();
                Log.e("[SMARTInfoQueue] Finish StandardOutput.ReadToEnd()");

                pProcess.WaitForExit();
            }
            catch (Exception ex)
            {
                Log.e("[SMARTInformation] SMARTMonToolReadSmartInfo(): Error, Exception => " + ex.ToString());
            }
            return ParserSmartctlResult(strResult, _detail, ref RetSMARTInfo, bGetInfo);


        }
        /// <summary>
        /// Parses smartctl "-a" text into a new RetSMARTInfo. It returns true when the attribute
        /// table header appeared and the final rating pass did not throw; USB types return false at
        /// once. Colon lines feed the feature state and self-test times, and other lines give
        /// routine names, conveyance support and attribute rows. IsOK is rebuilt from the
        /// per-attribute statuses after the loop.
        /// </summary>
        bool ParserSmartctlResult(string strResult, DiskDriveDetail _detail, ref SMARTInfo RetSMARTInfo, bool bGetInfo = false)
        {
            bool bRetRes = false;
            // Carries the self-test routine type from its name line to the polling-time line that
            // follows it.
            SMART_Self_Test_Type selfTestType = SMART_Self_Test_Type.SMART_Self_Test_None;

            m_tmpSCSIDiskInfo = new DiskSCSIInfo();
            // True from the attribute header until an error-log marker. Only while it is set are
            // lines without a colon parsed as attribute rows.
            bool bCheckSessionStart = false;
            bool bSuccessGetSmartInfo = false;
            Log.e("[SMARTInfoQueueElem] ParserSmartctlResult(): Start to parse the result string");

            RetSMARTInfo = new SMARTInfo();
            HDDDriveType _driveType = _detail.driveType;
            // These two numbers only appear in log lines. For types that are not RAID, the disk
            // number goes into iHidePhyDiskNum.
            int iDriveNumber = 0;
            int iHidePhyDiskNum = 0;
            string Manufacturer = _detail.m_Manufacturer;
            string ModelName = _detail.m_ModelName;
            string Firmware = _detail.m_FirmwareVer;

            switch (_driveType)
            {
                case HDDDriveType.USB_HDD:  //USB DISK, Sata or PATA
                case HDDDriveType.USB_SSD:
                    return false;
                case HDDDriveType.RAID_PATA:  //RAID PATA
                case HDDDriveType.RAID_SATA:  //RAID SATA
                    iDriveNumber = _detail.m_iDiskDriveNumber;
                    iHidePhyDiskNum = _detail.m_iRAIDCompNumber;
                    break;
                case HDDDriveType.PATA:  //PATA
                case HDDDriveType.SATA:  //SATA
                case HDDDriveType.SAS:  //SAS
                case HDDDriveType.FCAL:  //FCAL
                case HDDDriveType.SCSI_HDD:
                case HDDDriveType.SCSI_CDROM:
                    iDriveNumber = 0;
                    iHidePhyDiskNum = _detail.m_iDiskDriveNumber;
                    break;
                default:
                    iDriveNumber = 0;
                    iHidePhyDiskNum = _detail.m_iDiskDriveNumber;
                    break;
            }

            // Lines are split on Environment.NewLine, so the parse depends on the output using
            // that separator. Output joined by a bare line feed arrives as a single line, which
            // contains a colon and goes to the colon branch.
            String[] strAry = strResult.Split(new[] { Environment.NewLine }, StringSplitOptions.None);
            bool bStart = false;
            // Becomes true when the attribute header is seen, and it is the value the method
            // returns.
            bool bRetSmartInfo = false;

            foreach (string strLine in strAry)
            {
                bool isComplete = false;

                #region Check If Is Data Line
                // The error log that follows the attribute table ends the table; its marker line
                // has a colon, so it is checked before the colon test below.
                if (strLine.Contains("SMART Error Log Version:") || strLine.Contains("Error Counter logging not supported"))
                {
                    bCheckSessionStart = false;
                }

                // Every line with a colon takes this branch and never reaches the attribute
                // parser, so a table row containing a colon is not read as an attribute.
                if (strLine.Contains(":"))
                {
                    // The line is split at the first colon only. For example, "recommended polling
                    // time: ( 2) minutes." gives the topic "recommended polling time" and the
                    // value "( 2) minutes.".
                    string[] splitStr = strLine.Split(new char[] { ':' }, 2);
                    if (splitStr.Count() == 2)
                    {
                        #region Split Data
                        string topic = splitStr[0].Trim();
                        string value = splitStr[1].Trim();

                        switch (topic)
                        {
                            case "SMART support is":
                                // Exact "Enabled" or "Disabled" sets the enabled flag. Any other
                                // value is matched by substring to a feature state instead.
                                if (string.Compare(value, "Enabled") == 0)
                                {
                                    m_tmpSCSIDiskInfo.bSMART_FeatureSet_Enabled = true;
                                }
                                else if (string.Compare(value, "Disabled") == 0)
                                {
                                    m_tmpSCSIDiskInfo.bSMART_FeatureSet_Enabled = false;
                                }
                                else
                                {
                                    if (value.Contains("Available"))
                                    {
                                        m_tmpSCSIDiskInfo.mSMART_FeatureSet_State = SMART_FEATURE_SET_STATE.DEV_SUPPORT_EN_STATE_SUPPORTED;
                                        // continue inside this switch skips the rest of the loop
                                        // body for this line, while break only leaves the switch.
                                        continue;
                                    }
                                    else if (value.Contains("Unavailable"))
                                    {
                                        m_tmpSCSIDiskInfo.mSMART_FeatureSet_State = SMART_FEATURE_SET_STATE.DEV_SUPPORT_EN_STATE_NOT_SUPPORTED;
                                        continue;
                                    }
                                    else if (value.Contains("Ambiguous"))
                                    {
                                        m_tmpSCSIDiskInfo.mSMART_FeatureSet_State = SMART_FEATURE_SET_STATE.DEV_SUPPORT_EN_STATE_UNKNOWN;
                                        continue;
                                    }
                                    else
                                    {
                                        m_tmpSCSIDiskInfo.mSMART_FeatureSet_State = SMART_FEATURE_SET_STATE.DEV_SUPPORT_EN_STATE_ERROR;
                                        continue;
                                    }

                                }
                                break;
                            case "recommended polling time":
                                {
                                    Log.i("[SMARTINfoQueueElem] ParserSmartctlResult(): now parse the time value of " + value);
                                    int pos1 = -1;
                                    int pos2 = -1;
                                    // The minutes are the text between the first "(" and the first
                                    // ")". "( 2) minutes." gives " 2", which Convert.ToInt32 reads
                                    // as 2. This branch is outside the row try, so a non-numeric
                                    // value throws out of the parser and GetSMARTDATA's catch
                                    // turns the disk into a failure.
                                    pos1 = value.IndexOf("(");
                                    pos2 = value.IndexOf(")");
                                    int iTimeMinutes = 0;
                                    if (pos1 >= 0 && pos2 > 0 && pos1 != pos2)
                                    {
                                        iTimeMinutes = Convert.ToInt32(value.Substring((pos1 + 1), (pos2 - pos1 - 1)));
                                        if (iTimeMinutes < 0)
                                        {
                                            iTimeMinutes = 0;
                                        }
                                    }

                                    // Only Short, Extended and Conveyance routine types store a
                                    // time. The type is reset after use, so one routine-name line
                                    // feeds one polling time.
                                    switch (selfTestType)
                                    {
                                        case SMART_Self_Test_Type.SMART_Self_Test_Short:
                                            RetSMARTInfo.selfTestTime.m_iTimeShort = iTimeMinutes;
                                            break;
                                        case SMART_Self_Test_Type.SMART_Self_Test_Long:
                                            RetSMARTInfo.selfTestTime.m_iTimeLong = iTimeMinutes;
                                            break;
                                        case SMART_Self_Test_Type.SMART_Self_Test_ShortConveyance:
                                            RetSMARTInfo.selfTestTime.m_iTimeConveyance = iTimeMinutes;
                                            break;
                                        default:
                                            break;
                                    }
                                    Log.i("[SMARTINfoQueueElem] ParserSmartctlResult(): Read expected time of " + selfTestType.ToString() + "( " + iTimeMinutes + " mins )");

                                }
                                selfTestType = SMART_Self_Test_Type.SMART_Self_Test_None;
                                break;
                            default:
                                break;
                        }
                        #endregion

                    }
                    isComplete = false;

                }
                #endregion
                else
                {

                    #region Check Each Line
                    #region START OF INFORMATION SECTION
                    if (bStart == false)
                    {
                        bStart = strLine.Contains("START OF INFORMATION SECTION");
                    }
                    #endregion

                    #region Check Support Conveyance
                    // Only the lines that mention conveyance self-test support set this flag.
                    if (strLine.Contains("No Conveyance Self-test supported."))
                    {
                        RetSMARTInfo.isSupportConveyance = false;
                    }
                    else if (strLine.Contains("Conveyance Self-test supported."))
                    {
                        RetSMARTInfo.isSupportConveyance = true;
                    }
                    #endregion

                    #region Self Test Type
                    // The type is reset on every line without a colon. The routine-name line must
                    // therefore be followed by its polling-time line with only colon lines in
                    // between. A routine-name line that itself contains a colon is handled in the
                    // colon branch and never sets the type.
                    selfTestType = SMART_Self_Test_Type.SMART_Self_Test_None;
                    if (strLine.Contains("Short self-test routine"))
                    {
                        selfTestType = SMART_Self_Test_Type.SMART_Self_Test_Short;
                    }
                    else if (strLine.Contains("Extended self-test routine"))
                    {
                        selfTestType = SMART_Self_Test_Type.SMART_Self_Test_Long;
                    }
                    else if (strLine.Contains("Conveyance self-test routine"))
                    {
                        selfTestType = SMART_Self_Test_Type.SMART_Self_Test_ShortConveyance;
                    }
                    if (selfTestType != SMART_Self_Test_Type.SMART_Self_Test_None)
                    {
                        Log.i("[SMARTINfoQueueElem] ParserSmartctlResult(): we detect the time of routine tye " + selfTestType);
                    }

                    #endregion



                    //read data
                    if (strLine.Contains("ID# ATTRIBUTE_NAME          FLAG     VALUE WORST THRESH TYPE      UPDATED  WHEN_FAILED RAW_VALUE"))
                    {
                        // The header must match exactly, spacing included. It turns on row parsing
                        // and marks the output as having SMART data, which becomes the return
                        // value.
                        bCheckSessionStart = true;
                        bRetSmartInfo = true;
                        continue;
                    }

                    try
                    {
                        // Every non-empty line after the header is tried as a row. A first token
                        // that is not a number throws FormatException, which the outer catch logs
                        // before moving to the next line.
                        if (bCheckSessionStart && (strLine != ""))
                        {
                            int iAttributeId = Convert.ToInt32(strLine.Trim().Split(' ')[0]);
                            String sAttName = String.Empty;
                            bool bGetName = SMARTInfo.GetAttName(iAttributeId, Manufacturer, _driveType, ModelName, Firmware, out sAttName);

                            if (bGetName)
                            {
                                Data dataTmp = new Data("(" + iAttributeId.ToString("X") + ") " + sAttName);
                                RetSMARTInfo.isSupportSMARTInfo = true;

                                // Fields are counted from the first "0x", which is the FLAG
                                // column. For "194 Temperature_Celsius 0x0022 035 045 000 Old_age
                                // Always - 35 (Min/Max 20/45)" the tokens give current 35, worst
                                // 45 and threshold 0. A row without "0x" makes Substring(-1)
                                // throw, and the outer catch skips it.
                                int idx = strLine.IndexOf("0x");
                                string[] strTmp = strLine.Substring(idx).TrimEnd().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

                                dataTmp.m_Current = Convert.ToInt32(strTmp[1]);
                                dataTmp.m_Worst = Convert.ToInt32(strTmp[2]);
                                dataTmp.m_Threshold = Convert.ToInt32(strTmp[3]);
                                dataTmp.m_IsInData = true;
                                if (!bSuccessGetSmartInfo)
                                {
                                    if ((dataTmp.m_Current > 0) || (dataTmp.m_Worst > 0))
                                    {
                                        bSuccessGetSmartInfo = true;
                                    }
                                }

                                // Same rules as the ATA threshold pass. With threshold 10: current
                                // 50 and worst 40 give OK, current 50 and worst 5 give Warning,
                                // and current 5 gives Error; an equal value leaves m_IsOK
                                // unchanged. The IsOK set here is provisional and is rebuilt after
                                // the loop.
                                if (dataTmp.m_Current > dataTmp.m_Threshold && dataTmp.m_Worst > dataTmp.m_Threshold)
                                {
                                    dataTmp.m_IsOK = "OK";
                                }

                                if (dataTmp.m_Current > dataTmp.m_Threshold && dataTmp.m_Worst < dataTmp.m_Threshold)
                                {
                                    RetSMARTInfo.IsOK = SMARTStatus.RET_WARNING;
                                    dataTmp.m_IsOK = "Warning";
                                }

                                if (dataTmp.m_Current < dataTmp.m_Threshold)
                                {
                                    RetSMARTInfo.IsOK = SMARTStatus.RET_FAIL;
                                    dataTmp.m_IsOK = "Error";
                                }
                                // Worst and threshold both zero count as Error unless the allow
                                // list has an entry for this model and id. The id is formatted as
                                // hex, so id 194 becomes "0xC2".
                                if ((dataTmp.m_Worst == 0) && (dataTmp.m_Threshold == 0))
                                {
                                    string attToken = string.Format("0x{0:X}", iAttributeId);
                                    if (CheckSMARTDataList(@"AllowList", HDDSmartDataListFile, _detail.m_ModelName, attToken))
                                    {
                                        dataTmp.m_IsOK = "OK";
                                    }
                                    else
                                    {
                                        Log.i("[SMARTInfoQueueElem]ATAQuerySMARTData(): Attribute status is Error => attribute id: " + dataTmp.m_Attribute.ToString() + ", current value: " + dataTmp.m_Current + ", worst value: " + dataTmp.m_Worst + ", threshold value: " + dataTmp.m_Threshold + ", attribute Raw value: " + dataTmp.m_RawData + ", attribute Raw value (string): " + dataTmp.m_Data + ", status: " + dataTmp.m_IsOK);
                                        RetSMARTInfo.IsOK = SMARTStatus.RET_FAIL;
                                        dataTmp.m_IsOK = "Error";
                                    }
                                }
                                try
                                {
                                    // Raw values are kept only as text for smartctl rows; the
                                    // numeric raw value is always 0.
                                    dataTmp.m_RawData = 0;
                                    Log.i("[SMARTInformation]ATAReadSmartInfo():  get attribute for HddNumber = " + iHidePhyDiskNum + ", id: " + iAttributeId
                                        + ", current: " + dataTmp.m_Current
                                        + ", worst: " + dataTmp.m_Worst
                                        + ", threshold: " + dataTmp.m_Threshold
                                        + ", status: " + dataTmp.m_IsOK
                                        + ", attribute Raw value: " + dataTmp.m_RawData
                                        + ", attribute Raw value (string): " + dataTmp.m_Data
                                        );
                                    // Tokens from index 7 onward form the raw column. More than
                                    // eight tokens means the raw text contains spaces, and it is
                                    // rejoined with single spaces, so "35", "(Min/Max", "20/45)"
                                    // become "35 (Min/Max 20/45)". With eight or fewer tokens, the
                                    // last token is used.
                                    if (strTmp.Length > 8)
                                    {
                                        string sComposeData = "";
                                        for (int j = 7; j <= (strTmp.Length - 1); j++)
                                        {
                                            if (j == 7)
                                            {
                                                sComposeData = strTmp[j];
                                            }
                                            else
                                            {
                                                sComposeData = sComposeData + " " + strTmp[j];
                                            }
                                        }
                                        dataTmp.m_Data = sComposeData;
                                    }
                                    else
                                    {
                                        dataTmp.m_Data = strTmp.Last();
                                    }


                                    // The entry is added last. A row that throws while its raw
                                    // text is being built is logged and left out, and so is a
                                    // repeated id if Add rejects it.
                                    RetSMARTInfo.Attributes.Add(iAttributeId, dataTmp);

                                }
                                catch (Exception ex)
                                {
                                    Log.i("[SMARTINfoQueueElem] ParserSmartctlResult(): Exception =>" + ex);
                                    if (strTmp.Last() != null)
                                    {
                                        Log.i("[SMARTInfoQueueElem] ParserSmartctlResult(): the message to be parsed: " + strLine);
                                        Log.i("[SMARTInfoQueueElem] ParserSmartctlResult(): the raw value string: " + strTmp.Last());
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.i("[SMARTINfoQueueElem]ParserSmartctlResult(): Exception =>" + ex);
                        Log.i("[SMARTINfoQueueElem]ParserSmartctlResult(): parsed message =>" + strLine);
                        continue;
                    }


                    #endregion
                }

                //Complete 
                if (isComplete)
                {
                    break;
                }
            }

            // This all-zero check only writes a log line; it changes neither the statuses nor the
            // result.
            if (!bSuccessGetSmartInfo)
            {
                Log.i("[SMARTInfoQueueElem] ParserSmartctlResult(): all current and worst value are zero, its invalid data.");
            }


            var TestSMARTInfoError = -1;
            var TestSMARTInfoWarning = -1;
            try
            {
                if (bRetSmartInfo == true)
                {
                    Log.i("All attributes of SMART information has been returned.");
                    bCheckSessionStart = false;
                    Log.i("SMART info check attribute status HddNumber = " + iDriveNumber);
                    // The overall status is rebuilt from scratch: it starts at success, any
                    // attribute marked Error fails the drive, and any Warning raises it to warning
                    // unless it has already failed. Type is set to "ide" for every smartctl
                    // result, and DoWork overwrites it with the disk's interface on success.
                    RetSMARTInfo.IsOK = SMARTStatus.RET_SUCCESS;
                    RetSMARTInfo.Type = "ide";

                    #region Test SMARTInfo Error
                    try
                    {
                        // Same debug hook as the ATA path. Here only ids present in the parsed
                        // table can be forced, and the override is applied before the rebuild, so
                        // it decides IsOK.
                        TestSMARTInfoError = Convert.ToInt32(File.ReadAllText("TestSMARTInfoError.txt"));
                        Log.i("[SmartmontoolParseResult] found debug file TestSMARTInfoError.txt, content = " + TestSMARTInfoError);

                        TestSMARTInfoWarning = Convert.ToInt32(File.ReadAllText("TestSMARTInfoWarning.txt"));
                        Log.i("[SmartmontoolParseResult] found debug file TestSMARTInfoWarning.txt, content = " + TestSMARTInfoWarning);
                    }
                    catch (Exception)
                    {
                        Log.e("[SmartmontoolParseResult]  Cannot read the debug value of TestSMARTInfoError.txt, skip debugging mode ");
                    }
                    #endregion

                    foreach (var data in RetSMARTInfo.Attributes)
                    {
                        #region TEST_SMARTINFO_ERROR
                        if (TestSMARTInfoError == data.Key)
                        {
                            data.Value.m_IsOK = "Error";

                        }
                        else if (TestSMARTInfoWarning == data.Key)
                        {
                            data.Value.m_IsOK = "Warning";
                        }
                        #endregion

                        if (data.Value.m_IsOK == "Error")
                        {
                            Log.i("[SMARTInfoQueueElem]ParserSmartctlResult(): Attribute status(Error) => attribute id: " + data.Value.m_Attribute.ToString() + ", current value: " + data.Value.m_Current + ", worst value: " + data.Value.m_Worst + ", threshold value: " + data.Value.m_Threshold + ", attribute Raw value: " + data.Value.m_RawData + ", attribute Raw value (string): " + data.Value.m_Data + ", status: " + data.Value.m_IsOK);
                            RetSMARTInfo.IsOK = SMARTStatus.RET_FAIL;
                        }

                        if (data.Value.m_IsOK == "Warning" && RetSMARTInfo.IsOK != SMARTStatus.RET_FAIL)
                        {
                            Log.i("[SMARTInfoQueueElem]ParserSmartctlResult(): Attribute status(Warning) => attribute id: " + data.Value.m_Attribute.ToString() + ", current value: " + data.Value.m_Current + ", worst value: " + data.Value.m_Worst + ", threshold value: " + data.Value.m_Threshold + ", attribute Raw value: " + data.Value.m_RawData + ", attribute Raw value (string): " + data.Value.m_Data + ", status: " + data.Value.m_IsOK);
                            RetSMARTInfo.IsOK = SMARTStatus.RET_WARNING;
                        }
                    }
                }
                else
                {
                    Log.i("[SMARTInfoQueueElem]ParserSmartctlResult():All attributes of SMART information has been returned: ");
                    // Output without the attribute header is treated as having no SMART data.
                    RetSMARTInfo.isSupportSMARTInfo = false;
                }

                // Both branches return bRetSmartInfo, so bGetInfo does not change the result.
                if (bGetInfo)
                {
                    if (bRetSmartInfo)
                        bRetRes = true;
                    else
                        bRetRes = false;
                }
                else
                {
                    bRetRes = bRetSmartInfo;
                }
            }
            catch (Exception)
            {
                bRetRes = false;
            }

            return bRetRes;
        }

        /// <summary>
        /// Loads the XML file on every call. It looks for an HDD element, under an HDDSmartDataList
        /// of the given type, whose model and attr values both occur case-insensitively inside the
        /// disk's model name and attribute token. Matching is by substring, so attr "0x1" also
        /// matches token "0x1A". A load error, or an entry missing type, model or attr, logs and
        /// returns false for the whole check.
        /// </summary>
        bool CheckSMARTDataList(string list_type, string str_path, string sModelName, string sAttr)
        {
            try
            {
                Log.i("SMARTInfoQueue - CheckSMARTDataList(): Check SMART Data " + list_type);
                var p = XElement.Load(str_path).Descendants("HDDSmartDataList")
                                                .Where(hddSmartList => hddSmartList.Attribute("type").Value.Equals(list_type))
                                                .SelectMany(hddSmartList => hddSmartList.Elements("HDD")
                                                , (hddSmartList, element) => element);
                foreach (XElement value in p)
                {
                    string strTmpModel = (string)value.Attribute("model");
                    string strTmpAttr = (string)value.Attribute("attr");

                    if ((sModelName.ToLower(CultureInfo.InvariantCulture).Contains(strTmpModel.ToLower(CultureInfo.InvariantCulture))) && (sAttr.ToLower(CultureInfo.InvariantCulture).Contains(strTmpAttr.ToLower(CultureInfo.InvariantCulture))))
                    {
                        Log.i("SMARTInfoQueue - CheckSMARTDataList(): Found matched model name: " + sModelName + " and attribute: " + sAttr);
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.e("SMARTInfoQueue - CheckSMARTDataList(): load xml file fail ! " + str_path);
                Log.e("SMARTInfoQueue - CheckSMARTDataList(): Exception => " + ex.ToString());

                return false;
            }

            return false;
        }

        /// <summary>
        /// Builds the install folder from the 32-bit Program Files folder, then a brand folder,
        /// then one of two product folder names chosen by CheckModelType. CheckBrand only returns
        /// one of the four brands tested here, so a brand folder is always added. If the
        /// environment variable is missing, Path.Combine throws, and the smartctl callers catch it
        /// and report failure.
        /// </summary>
        public string GetInstallPath()
        {
            string brand = CheckBrand();
            // Lower-casing here makes CheckBrand's mixed-case results match the lower-case tests
            // below.
            brand = brand.ToLowerInvariant();
            string strPath = "";
            string sTmpFileName = string.Empty;

            ModelType enumModel = CheckModelType();
            if (enumModel == ModelType.Consumer)
            {
                sTmpFileName = "Care Center";
            }
            else
            {
                sTmpFileName = "ControlCenter";
            }

            if (brand == "alririo")
            {
                strPath = Path.Combine(ProgramFilesx86(), "Alririo\\");
                strPath = Path.Combine(strPath, sTmpFileName);
            }
            else if (brand == "gateway")
            {
                strPath = Path.Combine(ProgramFilesx86(), "Gateway\\");
                strPath = Path.Combine(strPath, sTmpFileName);
            }
            else if (brand == "calmelix bell")
            {
                strPath = Path.Combine(ProgramFilesx86(), "Calmelix Bell\\");
                strPath = Path.Combine(strPath, sTmpFileName);
            }
            else if (brand == "founder")
            {
                strPath = Path.Combine(ProgramFilesx86(), "Founder\\");
                strPath = Path.Combine(strPath, sTmpFileName);
            }

            return strPath;
        }

        /// <summary>
        /// Returns a normalized brand. It comes first from a Brand string in the OEM metadata
        /// registry keys, otherwise from the Manufacturer that WMI reports for
        /// Win32_ComputerSystem, otherwise from the default. Matching is by lower-cased substring,
        /// and anything unrecognised also becomes the default, so the result is always one of four
        /// values. Their mixed casing is lowered by GetInstallPath.
        /// </summary>
        public string CheckBrand()
        {
            string brand = string.Empty;

            // check brand firstly, if get value of Brand from registry, check if not null then return, otherwise query WMI.
            RegistryKey registryKey = null;

            try
            {
                // Open property key.
                // Open 64-bit copy first, then 32 bit.
                registryKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Wow6432Node\OEM\Metadata");
                if (registryKey != null)
                {
                    object registryValue = registryKey.GetValue("Brand");
                    if (registryValue != null && registryValue is string)
                    {
                        registryKey.Close();
                        brand = (string)registryValue;
                    }
                    else
                    {
                        registryKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\OEM\Metadata");
                        if (registryKey != null)
                        {
                            registryValue = registryKey.GetValue("Brand");
                            if (registryValue != null && registryValue is string)
                            {
                                registryKey.Close();
                                brand = (string)registryValue;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.w("[CheckBrand] read registry fail.", e);
            }


            // WMI is queried only when the registry gave no brand.
            if (string.IsNullOrEmpty(brand))
            {
                try
                {
                    ManagementObjectSearcher searcher = new ManagementObjectSearcher("select * from Win32_ComputerSystem");
                    // If WMI returns several objects, the last one with a Manufacturer wins. A
                    // read error sets the default brand, which a later object can still replace.
                    foreach (ManagementObject queryObj in searcher.Get())
                    {
                        try
                        {
                            if (queryObj.GetPropertyValue("Manufacturer") != null)
                            {
                                brand = queryObj["Manufacturer"].ToString();
                            }
                        }
                        catch (Exception e)
                        {
                            brand = "Alririo";
                            Log.e("[Check WMI] Exception on read: " + queryObj.GetPropertyValue("Manufacturer"), e);
                        }
                    }
                }
                catch (Exception e)
                {
                    brand = "Alririo";
                    Log.e("[Check WMI] Query WMI Brand information. ", e);
                }
            }

            // An empty or missing WMI answer also falls back to the default brand.
            if (string.IsNullOrEmpty(brand))
            {
                brand = "Alririo";
            }
            // Tests run in this order, so a manufacturer text containing more than one brand name
            // maps to the first one tested. A text with extra words around a brand name still maps
            // to that brand.
            if (brand.ToLowerInvariant().Contains("alririo"))
            {
                brand = "alririo";
            }
            else if (brand.ToLowerInvariant().Contains("gateway"))
            {
                brand = "Gateway";
            }
            else if (brand.ToLowerInvariant().Contains("calmelix bell"))
            {
                brand = "Calmelix Bell";
            }
            else if (brand.ToLowerInvariant().Contains("founder"))
            {
                brand = "founder";
            }
            else
                brand = "alririo";

            return brand;
        }

        /// <summary>
        /// Classifies the machine as Consumer or Commercial. A Model value under the OEM registry
        /// key decides when present: "commercial", in any case, means Commercial, and anything else
        /// means Consumer. Otherwise the lower-cased WMI model name is matched against four
        /// substrings. Finally, a marker file under the common application-data folder inverts
        /// whichever result was reached.
        /// </summary>
        public ModelType CheckModelType()
        {
            ModelType eModelTypeTmp;
            string sModelFromReg = ModelFromReg();
            if (!string.IsNullOrEmpty(sModelFromReg))
            {
                if (sModelFromReg.ToLowerInvariant().Equals("commercial"))
                {
                    eModelTypeTmp = ModelType.Commercial;
                }
                else
                {
                    eModelTypeTmp = ModelType.Consumer;
                }
            }
            else
            {
                string model = string.Empty;
                if (string.IsNullOrEmpty(model))
                {

                    try
                    {
                        ManagementObjectSearcher searcher = new ManagementObjectSearcher("select * from Win32_ComputerSystem");
                        foreach (ManagementObject queryObj in searcher.Get())
                        {
                            try
                            {
                                if (queryObj.GetPropertyValue("Model") != null)
                                {
                                    model = queryObj["Model"].ToString();
                                }
                            }
                            catch (Exception)
                            {
                                model = "";
                            }
                        }
                    }
                    catch (Exception)
                    {
                        model = "";
                    }
                }
                // Missing or failed WMI data leaves an empty model, which matches none of the
                // substrings and gives Consumer.
                if (string.IsNullOrEmpty(model))
                {
                    model = "";
                }
                model = model.ToLowerInvariant();
                model = model.Trim();
                // Matching is by substring on the trimmed, lower-cased name, so "tm" matches any
                // model containing those two letters in a row.
                if (model.Contains("tm") || model.Contains("travelmate") || model.Contains("veriton") || model.Contains("extensa"))
                {
                    eModelTypeTmp = ModelType.Commercial;
                }
                else
                {
                    eModelTypeTmp = ModelType.Consumer;
                }

            }

            // The marker file swaps the two types rather than forcing one, so its effect depends
            // on the registry or WMI result.
            if (File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\alririo\CareCenter\env.dat"))
            {
                if (eModelTypeTmp == ModelType.Commercial)
                {
                    eModelTypeTmp = ModelType.Consumer;
                }
                else
                {
                    eModelTypeTmp = ModelType.Commercial;
                }
            }
            return eModelTypeTmp;
        }

        /// <summary>
        /// The two machine classes. GetInstallPath uses them to pick the product folder name.
        /// </summary>
        public enum ModelType
        {
            Consumer,
            Commercial
        }

        /// <summary>
        /// Returns the 32-bit Program Files folder. A 64-bit process (pointer size 8), or a 32-bit
        /// process under WOW64 where PROCESSOR_ARCHITEW6432 is set, reads ProgramFiles(x86). A
        /// 32-bit process on a 32-bit system reads ProgramFiles. A missing variable gives null.
        /// </summary>
        private static string ProgramFilesx86()
        {
            if (8 == IntPtr.Size
                || (!string.IsNullOrEmpty(Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432"))))
            {
                return Environment.GetEnvironmentVariable("ProgramFiles(x86)");
            }

            return Environment.GetEnvironmentVariable("ProgramFiles");
        }

        /// <summary>
        /// Reads the Model value from an OEM key under HKLM, read-only. A missing key gives an
        /// empty string and a missing value gives null. A non-string value or any other error is
        /// swallowed and leaves the empty string. CheckModelType treats all of these as absent.
        /// </summary>
        private string ModelFromReg()
        {
            string subkey = @"SOFTWARE\OEM\CareCenter";

            string modelFromReg = string.Empty;

            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(subkey, false))
                {
                    if (key != null)
                    {
                        modelFromReg = (string)key.GetValue("Model");
                    }
                }
            }
            catch
            {
                // do nothing
            }
            return modelFromReg;
        }

    }

}
