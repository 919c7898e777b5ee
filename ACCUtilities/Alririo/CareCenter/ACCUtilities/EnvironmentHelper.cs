/*
 * Gathers facts about the machine once, in the constructor, and exposes them through getters.
 * Brand name and install folder come from CheckEnvironment's brand and model type, whether the
 * product package is installed comes from its uninstall registry entry, S mode comes from a helper
 * executable's exit code plus a marker file, and ARM comes from a WMI query. The S-mode decision
 * depends on the install check, so that check runs first. _Instance lazily creates one shared
 * object, while constructing another with new repeats every probe.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using LogDebug;
using Microsoft.Win32;
using static Alririo.CareCenter.Plugin.ACCPlugin;

namespace Alririo.CareCenter.ACCUtilities
{
    //BrandName/Logo define
    public class EnvironmentHelper
    {
        #region private static definition
        private static EnvironmentHelper _instance;
        #endregion

        #region private definition
        private string _installPath;
        private string _currentBrandName;
        private bool _Is_S_Mode;
        private bool _Is_Get_S_mode_Success;
        private bool _Is_BG_Installed;
        private bool _Is_ModeChange;
        private bool _Is_ARM_Mode;
        private string _appDataTestPath;
        #endregion

        #region public definition
        /// <summary>
        /// The first access creates the instance. That runs the whole constructor, including the
        /// external process and the WMI query, on the calling thread.
        /// </summary>
        public static EnvironmentHelper _Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new EnvironmentHelper();
                }

                return _instance;
            }
        }
        #endregion

        public EnvironmentHelper()
        {
            string brandName;
            brandName = CheckEnvironment.Instance.CheckBrand();
            // Lower-cased so the comparisons below ignore case; "ALRIRIO" becomes "alririo". A
            // brand matching none of the four names leaves _currentBrandName and _installPath
            // null.
            brandName = brandName.ToLower();

            // Commercial models install under "ControlCenter" and all other model types under "Care
            // Center". The folder names differ by a space as well as by the word.
            if (CheckEnvironment.Instance.CheckModelType() == ModelType.CommercialModel)
            {
                if (brandName == "alririo")
                {
                    _currentBrandName = "Alririo";
                    _installPath = System.IO.Path.Combine(
                        Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), @"Alririo\ControlCenter\");
                } else if (brandName == "gateway")
                {
                    _currentBrandName = "Gateway";
                    _installPath = System.IO.Path.Combine(
                        Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), @"Gateway\ControlCenter\");
                } else if (brandName == "calmelix bell")
                {
                    _currentBrandName = "Calmelix Bell";
                    _installPath = System.IO.Path.Combine(
                        Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), @"Calmelix Bell\ControlCenter\");
                } else if (brandName == "founder")
                {
                    _currentBrandName = "Founder";
                    _installPath = System.IO.Path.Combine(
                        Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), @"Founder\ControlCenter\");
                }
            }
            else
            {
                if (brandName == "alririo")
                {
                    _currentBrandName = "Alririo";
                    _installPath = System.IO.Path.Combine(
                        Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), @"Alririo\Care Center\");
                } else if (brandName == "gateway")
                {
                    _currentBrandName = "Gateway";
                    _installPath = System.IO.Path.Combine(
                        Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), @"Gateway\Care Center\");
                } else if (brandName == "calmelix bell")
                {
                    _currentBrandName = "Calmelix Bell";
                    _installPath = System.IO.Path.Combine(
                        Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), @"Calmelix Bell\Care Center\");
                } else if (brandName == "founder")
                {
                    _currentBrandName = "Founder";
                    _installPath = System.IO.Path.Combine(
                        Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), @"Founder\Care Center\");
                }
            }

            // Needed before the switch, because for an UNLOCKED result it decides which of
            // _Is_S_Mode and _Is_ModeChange get set.
            _Is_BG_Installed = Is_BG_Installed();
            try {

                // The probe's exit code is read as a lockdown mode. Exit 0 with no uninstall entry
                // gives _Is_S_Mode and _Is_ModeChange true, exit 0 with the entry gives false, and
                // exit 1 or 2 gives true. Exit 3 or any other value matches no case and leaves
                // _Is_S_Mode false unless the marker file below exists.
                switch(SModeDetect())
                {
                    case WLDP_WINDOWS_LOCKDOWN_MODE.WLDP_WINDOWS_LOCKDOWN_MODE_UNLOCKED:
                    if(_Is_BG_Installed)
                    {
                        _Is_S_Mode = false;
                    }
                    else
                    {
                        _Is_S_Mode = true;
                        _Is_ModeChange = true;
                    }
                    break;
                    case WLDP_WINDOWS_LOCKDOWN_MODE.WLDP_WINDOWS_LOCKDOWN_MODE_TRIAL:
                    _Is_S_Mode = true;
                    break;
                    case WLDP_WINDOWS_LOCKDOWN_MODE.WLDP_WINDOWS_LOCKDOWN_MODE_LOCKED:
                    _Is_S_Mode = true;
                    break;
                }

                // A LightMode.dat file in the common application data folder forces S mode on,
                // whatever the probe returned, and leaves _Is_ModeChange as set above.
                _appDataTestPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "alririo\\CareCenter\\LightMode.dat");

                if(File.Exists(_appDataTestPath))
                {
                    _Is_S_Mode = true;
                }   
            } catch(Exception ex)
            {
                // If anything above throws, _Is_S_Mode keeps whatever value it had at that point.
                _Is_Get_S_mode_Success = false;
            }

            #region Check for ARM platform start
            {
                try
                {
                    // dafault OS is 64bit: amd64 or x86, on ARM Device, it stands for the true OSArchitecture
                    // the main goal for read OSArchitecture here is for early detect if it's ARM platform.
                    String osName = string.Empty;
                    // Fills osName with the OSArchitecture property of Win32_OperatingSystem.
                    // osName starts empty, so if nothing is written the ARM test below is false.
                    HardwareDeviceManager.Get_WMI_Info("SELECT * FROM Win32_OperatingSystem", "OSArchitecture", ref osName);

                    // Invariant lower-casing makes a value such as "ARM 64-bit" match, while
                    // "64-bit" alone does not.
                    if (osName.ToLower(CultureInfo.InvariantCulture).Contains("arm"))
                    {
                        _Is_ARM_Mode = true; // for refactor some code in CareCenter Service desgin for ARM
                        Log.i("[EnvironmentHelper] OperatingSystem is ARM");
                    }

                    Log.i("[EnvironmentHelper] OperatingSystem Name : " + osName);
                }
                catch
                {
                    // Any failure in the query counts as not ARM.
                    _Is_ARM_Mode = false;
                    Log.e("[EnvironmentHelper] OperatingSystem Name Get Error");
                }
            }
            #endregion Check for ARM platform End
        }

        /// <summary>
        /// Looks for the product's uninstall entry, picking the product code by model type. It
        /// checks the 32-bit view under Wow6432Node first and the native view second, and an entry
        /// counts only with a DisplayVersion value. Registry.GetValue returns the null default both
        /// for a missing key and for a missing value, so either reads as not installed.
        /// </summary>
        public bool Is_BG_Installed()
        {

            ModelType modelType = CheckEnvironment.Instance.CheckModelType();

            string guidForacc = "{AFB52E98-7597-4484-9202-58F0FD3512ED}";

            if(modelType == ModelType.CommercialModel)
            {
                guidForacc = "{AFB52E98-7597-4484-9202-58F0FD3512ED}";
            }
            else
            {
                guidForacc = "{3F567CF1-F0C6-4BC5-99E2-28CF97003985}";
            }

            try
            {
                object result = null;
                // 64bit
                string key64 = "HKEY_LOCAL_MACHINE";
                string subKey64 = string.Format(@"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall\{0}", guidForacc);
                result = Registry.GetValue(key64 + "\\" + subKey64, "DisplayVersion", null);

                if (result != null)
                {
                    return true;
                }

                //32bit
                if (result == null)
                {
                    string key32 = "HKEY_LOCAL_MACHINE";
                    string subKey32 = string.Format(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{0}", guidForacc);
                    result = Registry.GetValue(key32 + "\\" + subKey32, "DisplayVersion", null);
                    if (result != null)
                    {
                        return true;
                    }
                }
            }
            catch
            {
                // A registry access error, such as missing permission, reads as not installed.
                return false;
            }
            return false;
        }

        private enum TextColorType
        {
            MouseEventNorm,
            MouseEventHover,
            MouseEventPressed,

            Normal,
            Disable,

        }

        /// <summary>
        /// Compared with the exit code of SModeChangeDetection.exe through a plain cast. MAX has no
        /// case in the constructor's switch.
        /// </summary>
        public enum WLDP_WINDOWS_LOCKDOWN_MODE
        {
            WLDP_WINDOWS_LOCKDOWN_MODE_UNLOCKED = 0,
            WLDP_WINDOWS_LOCKDOWN_MODE_TRIAL = 1,
            WLDP_WINDOWS_LOCKDOWN_MODE_LOCKED = 2,
            WLDP_WINDOWS_LOCKDOWN_MODE_MAX = 3,
        }

        /// <summary>
        /// Runs SModeChangeDetection.exe from this assembly's folder with a hidden window and waits
        /// for it without a timeout, so the constructor blocks as long as the probe runs. A missing
        /// executable or a failed start gives LOCKED, which the constructor treats as S mode.
        /// </summary>
        private WLDP_WINDOWS_LOCKDOWN_MODE SModeDetect() {

            string _SModeDetectionExePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\SModeChangeDetection.exe";

            try
            {
                if (File.Exists(_SModeDetectionExePath))
                {
                    using (Process process = new Process
                    {
                        StartInfo =
                        {
                            WindowStyle = ProcessWindowStyle.Hidden,
                            FileName = _SModeDetectionExePath
                        }
                    })
                    {
                        process.Start();
                        process.WaitForExit();

                        // Cast without range checking, so an exit code outside 0 to 3 becomes an
                        // unnamed enum value.
                        return (WLDP_WINDOWS_LOCKDOWN_MODE)process.ExitCode;
                    }
                } else
                {
                    return WLDP_WINDOWS_LOCKDOWN_MODE.WLDP_WINDOWS_LOCKDOWN_MODE_LOCKED;
                }

            }
            catch (Exception ex)
            {
                return WLDP_WINDOWS_LOCKDOWN_MODE.WLDP_WINDOWS_LOCKDOWN_MODE_LOCKED;
            }

        }

        /// <summary>
        /// Null when the brand matched none of the known names.
        /// </summary>
        public string GetInstallPath() {
            return _installPath;
        }

        public string GetCurrentBrandName() {
            return _currentBrandName;
        }

        public bool Get_IS_S_Mode_Result() {
            return _Is_S_Mode;
        }

        /// <summary>
        /// Returns whether Is_BG_Installed found the uninstall entry at construction.
        /// </summary>
        public bool Get_IS_BG_Installed_Result_Success()
        {
            return _Is_BG_Installed;
        }

        /// <summary>
        /// True when Windows has left S mode (the probe answers UNLOCKED) while the product's
        /// background package is not installed yet: the recommended-apps window is then offered.
        /// </summary>
        public bool Get_IS_Need_To_Launch_Promote_Window()
        {
            return _Is_ModeChange;
        }

        /// <summary>
        /// True only when the OSArchitecture value contained "arm".
        /// </summary>
        public bool Get_IS_ARM_Result()
        {
            return _Is_ARM_Mode;
        }
    }
}
