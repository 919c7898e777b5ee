/*
 * Registers the tune-up monitors with the monitor framework and owns the analytics client they
 * share. The constructor sets the plugin type and creates the static _ga, which the monitors call
 * through MonitorPlugin._ga. InitMonitorObjects builds each monitor once, names it, sets its
 * status, seeds default settings and adds it to _MonitorSelector. Each monitor has its own try, so
 * a failure is logged and the others still register.
 */
using System;
using MonitorControlLib;
using Monitor_daNetLib4;
using Alririo.CareCenter.ACCUtilities;
using static Alririo.CareCenter.ACCUtilities.GAFactory;
namespace VellaTo
{
    public class MonitorPlugin : IMPlugin
    {
        MonitorDeleteJunkFiles MDJF;
        MonitorDiskDefragment MDD;
        MonitorCleanDisk MCD;
        MonitorStartUpApps MSA;
        private static String CLASSNAME = "[MonitorPlugin]";

        /// <summary>
        /// Static so the monitors reach it without a plugin reference; each new plugin replaces it.
        /// </summary>
        public static IGA _ga;
        public MonitorPlugin()
        {
            this.SetPluginType(MonitorEnums.Plugins.AC_TUNEUP);

            _ga = new GAFactory().CreateGAClient(GADefine.KeyName.Monitor);
        }


        /// <summary>
        /// Register monitor function
        /// </summary>
        public override void InitMonitorObjects()
        {
            // The null check keeps a second call from creating or adding this monitor again; if
            // the constructor throws, the field stays null and the next call tries again.
            if (MDJF == null)
            {
                try
                {
                    MDJF = new MonitorDeleteJunkFiles();
                    MDJF._monitorName = MonitorEnums.MonitorObjectNames.MDeleteJunkFiles.ToString();
                    MDJF._monitorStatus = MonitorEnums.MonitorStatus.ENABLE;
                    // Keys come from the monitor's own fields, so the names registered here are
                    // the ones it reads back.
                    MDJF.AddDefaultValue(MDJF._NotifyInterval_second, MDJF._scanInterval, MonitorEnums.RegistryValueType.INT);
                    MDJF.AddDefaultValue("Test", "false", MonitorEnums.RegistryValueType.STRING);
                    MDJF.AddDefaultValue(MDJF._NotifyPercent, MDJF._notifyPercent, MonitorEnums.RegistryValueType.INT);
                    MDJF.AddDefaultValue(MDJF._CleanRecycleBin, MonitorEnums.MonitorStatus.ENABLE.ToString(), MonitorEnums.RegistryValueType.STRING);
                    MDJF.AddDefaultValue(MDJF._CleanTempFolder, MonitorEnums.MonitorStatus.ENABLE.ToString(), MonitorEnums.RegistryValueType.STRING);
                    MDJF.AddDefaultValue(MDJF._CleanBrowserCache, MonitorEnums.MonitorStatus.ENABLE.ToString(), MonitorEnums.RegistryValueType.STRING);

                    MDJF.AddDefaultValue(MonitorEnums.MonitorCondition.MIN_RUNNING_HOURS.ToString(), MonitorEnums.MonitorStatus.DISABLE.ToString(), MonitorEnums.RegistryValueType.STRING);
                    MDJF.AddDefaultValue(MonitorEnums.MonitorCondition.USER_INPUT_TRIGGER.ToString(), MonitorEnums.MonitorStatus.DISABLE.ToString(), MonitorEnums.RegistryValueType.STRING);
                    LogDebug.Log.i(CLASSNAME + "[InitMonitorObjects] Add delete junk files monitor default value done.");
                    _MonitorSelector.AddMonitorObj(MDJF);
                    LogDebug.Log.i(CLASSNAME + "[InitMonitorObjects] Add delete junk files monitor done.");
                }
                catch (System.Exception e)
                {
                    // The failure is logged with the exception message, and the remaining monitors
                    // are still set up.
                    LogDebug.Log.e(CLASSNAME + "[InitMonitorObjects] Initial delete junk files monitor failed, exception: " + e.Message);
                }
            }

            if (MDD == null)
            {
                try
                {
                    MDD = new MonitorDiskDefragment();
                    MDD._monitorName = MonitorEnums.MonitorObjectNames.MDiskDefrag.ToString();
                    MDD._monitorStatus = MonitorEnums.MonitorStatus.ENABLE;
                    // Seeds 7200000 ms and 10%, the field defaults in MonitorDiskDefragment, which
                    // ChangeInterval_Long and IsSystemSpaceLessThanValue read back from
                    // _valueLists.
                    MDD.AddDefaultValue(MDD._NotifyInterval_second, MDD._scanInterval, MonitorEnums.RegistryValueType.INT);
                    MDD.AddDefaultValue(MDD._NotifyPercent, MDD._notifyPercent, MonitorEnums.RegistryValueType.INT);
                    MDD.AddDefaultValue("Test", "false", MonitorEnums.RegistryValueType.STRING);
                    MDD.AddDefaultValue(MonitorEnums.MonitorCondition.MIN_RUNNING_HOURS.ToString(), MonitorEnums.MonitorStatus.DISABLE.ToString(), MonitorEnums.RegistryValueType.STRING);
                    MDD.AddDefaultValue(MonitorEnums.MonitorCondition.USER_INPUT_TRIGGER.ToString(), MonitorEnums.MonitorStatus.DISABLE.ToString(), MonitorEnums.RegistryValueType.STRING);
                    LogDebug.Log.i(CLASSNAME + "[InitMonitorObjects] Add disk defragment monitor default value done.");
                    _MonitorSelector.AddMonitorObj(MDD);
                    LogDebug.Log.i(CLASSNAME + "[InitMonitorObjects] Add disk defragment monitor done.");
                }
                catch (System.Exception e)
                {
                    LogDebug.Log.e(CLASSNAME + "[InitMonitorObjects] Initial disk defragment monitor failed, exception: " + e.Message);
                }
            }

            if (MCD == null)
            {
                try
                {
                    // The clean disk monitor gets no condition defaults, only interval, percent
                    // and "Test".
                    MCD = new MonitorCleanDisk();
                    MCD._monitorName = MonitorEnums.MonitorObjectNames.MCleanDisk.ToString();
                    MCD._monitorStatus = MonitorEnums.MonitorStatus.ENABLE;
                    // StartMonitor and CountingSpacePercent read these two keys back, so 7200000
                    // ms and 10% apply until they are changed.
                    MCD.AddDefaultValue(MCD._NotifyInterval_second, MCD._scanInterval, MonitorEnums.RegistryValueType.INT);
                    MCD.AddDefaultValue(MCD._NotifyPercent, MCD._notifyPercent, MonitorEnums.RegistryValueType.INT);
                    MCD.AddDefaultValue("Test", "false", MonitorEnums.RegistryValueType.STRING);
                    _MonitorSelector.AddMonitorObj(MCD);
                    LogDebug.Log.i(CLASSNAME + "[InitMonitorObjects] Add clean disk monitor done.");
                }
                catch (System.Exception e)
                {
                    LogDebug.Log.e(CLASSNAME + "[InitMonitorObjects] Initial clean disk monitor failed, exception: " + e.Message);
                }
            }

            if (MSA == null)
            {
                try
                {
                    MSA = new MonitorStartUpApps();
                    MSA._monitorName = MonitorEnums.MonitorObjectNames.MStartApp.ToString();
                    MSA._monitorStatus = MonitorEnums.MonitorStatus.ENABLE;

                    // On Windows 7 the startup application monitor is still registered, but with
                    // DISABLE status.
                    if (OSVersion.Instance.GetOSVersion() == OSVersionEnum.Windows7)
                    {
                        LogDebug.Log.i(CLASSNAME + "[InitMonitorObjects] Disable startup application monitor because OS version is Win7.");
                        MSA._monitorStatus = MonitorEnums.MonitorStatus.DISABLE;
                    }

                    // Only "Test" and USER_INPUT_TRIGGER are seeded for this monitor; it gets no
                    // interval or percent.
                    MSA.AddDefaultValue("Test", "false", MonitorEnums.RegistryValueType.STRING);
                    MSA.AddDefaultValue(MonitorEnums.MonitorCondition.USER_INPUT_TRIGGER.ToString(), MonitorEnums.MonitorStatus.DISABLE.ToString(), MonitorEnums.RegistryValueType.STRING);
                    LogDebug.Log.i(CLASSNAME + "[InitMonitorObjects] Add startup application monitor default value done.");
                    _MonitorSelector.AddMonitorObj(MSA);
                    LogDebug.Log.i(CLASSNAME + "[InitMonitorObjects] Add startup application monitor done.");
                }
                catch (System.Exception e)
                {
                    LogDebug.Log.e(CLASSNAME + "[InitMonitorObjects] Initial startup application monitor failed, exception: " + e.Message);
                }
            }
        }
    }
}
