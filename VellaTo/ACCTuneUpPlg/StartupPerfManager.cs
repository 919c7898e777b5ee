using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Microsoft.Win32;

namespace Alririo.CareCenter.ACCTuneUpPlg
{
    /// <summary>A program that starts with Windows: from a Run key or a Startup folder.</summary>
    public class StartupPerfData
    {
        public string Name;
        public string Command;
        /// <summary>The Run key or the Startup folder it comes from.</summary>
        public string Location;
        /// <summary>False when the user turned it off in the Task Manager (StartupApproved).</summary>
        public bool Enabled;
    }

    /// <summary>How much the startup programs weigh on the boot.</summary>
    public class StartupLoading
    {
        /// <summary>The startup programs that run.</summary>
        public int CurrentLoaing { get; set; }

        /// <summary>All the startup programs, the turned-off ones too.</summary>
        public int TotalLoading { get; set; }

        /// <summary>The load the monitor warns of above 15.</summary>
        public int StartupLoadingScore
        {
            get { return CurrentLoaing; }
        }
    }

    /// <summary>Lists the programs that start with Windows, from the Run keys and the Startup folders.</summary>
    public class StartupPerfManager
    {
        private const string RunKey = @"Software\Microsoft\Windows\CurrentVersion\Run";
        private const string ApprovedKey = @"Software\Microsoft\Windows\CurrentVersion\Explorer\StartupApproved\";

        public void ShowStartupAppData(ref ObservableCollection<StartupPerfData> startupApps)
        {
            startupApps.Clear();
            // The machine's keys are read in the 64-bit view, where the 32-bit Run key is the
            // WOW6432Node one, whatever the bitness of this process.
            using (RegistryKey machine = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            {
                AddRunKey(startupApps, Registry.CurrentUser, RunKey, "Run");
                AddRunKey(startupApps, machine, RunKey, "Run");
                AddRunKey(startupApps, machine, @"Software\WOW6432Node\Microsoft\Windows\CurrentVersion\Run", "Run32");
                AddFolder(startupApps, Registry.CurrentUser, Environment.GetFolderPath(Environment.SpecialFolder.Startup));
                AddFolder(startupApps, machine, Environment.GetFolderPath(Environment.SpecialFolder.CommonStartup));
            }
        }

        public int CalCurrentStartupLoading(ObservableCollection<StartupPerfData> startupApps)
        {
            return startupApps.Count(app => app.Enabled);
        }

        public int CalTotalStartupLoading(ObservableCollection<StartupPerfData> startupApps)
        {
            return startupApps.Count;
        }

        private static void AddRunKey(ObservableCollection<StartupPerfData> startupApps, RegistryKey hive, string path, string approvedName)
        {
            using (RegistryKey key = hive.OpenSubKey(path))
            {
                if (key == null)
                {
                    return;
                }
                foreach (string name in key.GetValueNames())
                {
                    startupApps.Add(new StartupPerfData { Name = name, Command = key.GetValue(name) as string, Location = hive.Name + @"\" + path, Enabled = IsApproved(hive, approvedName, name) });
                }
            }
        }

        private static void AddFolder(ObservableCollection<StartupPerfData> startupApps, RegistryKey hive, string folder)
        {
            if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
            {
                return;
            }
            foreach (string file in Directory.GetFiles(folder).Where(f => !Path.GetFileName(f).Equals("desktop.ini", StringComparison.OrdinalIgnoreCase)))
            {
                startupApps.Add(new StartupPerfData { Name = Path.GetFileName(file), Command = file, Location = folder, Enabled = IsApproved(hive, "StartupFolder", Path.GetFileName(file)) });
            }
        }

        /// <summary>Turned off when StartupApproved holds the entry with an odd first byte (2 on, 3 off).</summary>
        private static bool IsApproved(RegistryKey hive, string approvedName, string name)
        {
            using (RegistryKey key = hive.OpenSubKey(ApprovedKey + approvedName))
            {
                byte[] state = null;
                if (key != null)
                {
                    state = key.GetValue(name) as byte[];
                }
                return state == null || state.Length == 0 || (state[0] & 1) == 0;
            }
        }
    }
}
