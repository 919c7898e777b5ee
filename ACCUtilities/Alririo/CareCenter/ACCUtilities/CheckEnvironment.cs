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
    /// <summary>
    /// Brand and model of this machine: the OEM metadata in the registry first, then WMI
    /// Win32_ComputerSystem. A %ProgramData%\alririo\CareCenter\env.dat marker flips the model.
    /// </summary>
    public class CheckEnvironment
    {
        private static CheckEnvironment _instance;

        /// <summary>The main program's assembly, which holds the resources of every pack URI.</summary>
        public static string AssemblyName = "CareCenter";

        public static CheckEnvironment Instance
        {
            get { return _instance ?? (_instance = new CheckEnvironment()); }
        }

        /// <summary>One of "alririo", "Gateway", "Calmelix Bell" or "founder"; "alririo" when unknown.</summary>
        public string CheckBrand()
        {
            string brand = ReadLocalMachine(@"SOFTWARE\Wow6432Node\OEM\Metadata", "Brand");
            if (string.IsNullOrEmpty(brand))
            {
                brand = ReadLocalMachine(@"SOFTWARE\OEM\Metadata", "Brand");
            }
            if (string.IsNullOrEmpty(brand))
            {
                brand = ReadComputerSystem("Manufacturer");
            }
            brand = brand.ToLowerInvariant();
            if (brand.Contains("gateway"))
            {
                return "Gateway";
            }
            if (brand.Contains("calmelix bell"))
            {
                return "Calmelix Bell";
            }
            if (brand.Contains("founder"))
            {
                return "founder";
            }
            return "alririo";
        }

        /// <summary>
        /// The registry value OEM\CareCenter\Model "commercial" means Commercial and any other value
        /// Consumer; without one, commercial model names in the WMI model decide.
        /// </summary>
        public ModelType CheckModelType()
        {
            bool commercial;
            string model = ReadLocalMachine(@"SOFTWARE\OEM\CareCenter", "Model");
            if (!string.IsNullOrEmpty(model))
            {
                commercial = model.ToLowerInvariant() == "commercial";
            }
            else
            {
                model = ReadComputerSystem("Model").ToLowerInvariant().Trim();
                commercial = model.Contains("tm") || model.Contains("travelmate") || model.Contains("veriton") || model.Contains("extensa");
            }
            if (File.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"alririo\CareCenter\env.dat")))
            {
                commercial = !commercial;
            }
            return commercial ? ModelType.Commercial : ModelType.Consumer;
        }

        /// <summary>"Commercial" or "Consumer".</summary>
        public string CheckModelTypeStr()
        {
            return CheckModelType() == ModelType.Commercial ? "Commercial" : "Consumer";
        }

        /// <summary>
        /// The screen's DPI as the image and style folders name it: 96, 120, 144 or 192 (above 144).
        /// </summary>
        public int CheckDPI()
        {
            int dpi = 96;
            object applied = Registry.GetValue(@"HKEY_CURRENT_USER\Control Panel\Desktop\WindowMetrics", "AppliedDPI", null);
            if (applied is int)
            {
                dpi = (int)applied;
            }

            if (dpi <= 96)
            {
                return 96;
            }
            else if (dpi <= 120)
            {
                return 120;
            }
            else if (dpi <= 144)
            {
                return 144;
            }
            return 192;
        }

        /// <summary>True when the UI language is Arabic, which is laid out right to left.</summary>
        public bool IsArbic()
        {
            return CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "ar";
        }

        /// <summary>The version of the running program.</summary>
        public string GetUWPVersion()
        {
            Assembly program = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
            return program.GetName().Version.ToString();
        }

        /// <summary>The version of the installed program, as its shared library carries it.</summary>
        public string GetAppVersion()
        {
            return FileVersionInfo.GetVersionInfo(typeof(CheckEnvironment).Assembly.Location).ProductVersion;
        }

        /// <summary>True on Windows 10 version 1709 (RS3, build 16299) or later.</summary>
        public bool getRS3Flag()
        {
            int build;
            return int.TryParse(ReadLocalMachine(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion", "CurrentBuildNumber"), out build) && build >= 16299;
        }

        /// <summary>
        /// The generation of the registration service the machine registers with: the value
        /// OEM\Registration\GREGVersion, "V2" when there is none.
        /// </summary>
        public string getGregVersion()
        {
            return ReadLocalMachine(@"SOFTWARE\OEM\Registration", "GREGVersion") ?? "V2";
        }

        private static string ReadLocalMachine(string subKey, string name)
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(subKey))
                {
                    return key == null ? null : key.GetValue(name) as string;
                }
            }
            catch (Exception e)
            {
                Log.w("[CheckEnvironment] read registry " + subKey + " fail.", e);
                return null;
            }
        }

        private static string ReadComputerSystem(string property)
        {
            string value = "";
            try
            {
                HardwareDeviceManager.Get_WMI_Info("select * from Win32_ComputerSystem", property, ref value);
            }
            catch (Exception e)
            {
                Log.e("[CheckEnvironment] Query WMI " + property + ".", e);
            }
            return value;
        }
    }
}
