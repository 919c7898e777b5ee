// Does the background monitor host's part for its plug-ins: loads each MonitorPlugin beside it,
// filters it, lets it register its monitors, hands each monitor its stored values and starts the
// enabled ones, then stays up while their timers run. On Windows it is a WPF process with the main
// program's MUI dictionary, from which the monitors take their texts; where WPF does not run, the
// monitors that need the texts fail to build, as they log.
// MonitorHost.exe [--seconds N] [plug-in.dll ...]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using Monitor_daNetLib4;
using MonitorControlLib;
using MonitorDataHelper;

namespace MonitorHost
{
    internal static class Program
    {
        private static readonly string[] PlugIns = { "ACCSupportMonitor.dll", "VellaTo.dll" };

        [STAThread]
        private static int Main(string[] args)
        {
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                LoadTexts();
            }
            List<string> files = args.Where(a => a.EndsWith(".dll", StringComparison.OrdinalIgnoreCase)).ToList();
            int seconds = args.Contains("--seconds") ? int.Parse(args[Array.IndexOf(args, "--seconds") + 1]) : -1;
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            DataHelper store = new DataHelper();
            List<IMPlugin> running = new List<IMPlugin>();

            foreach (string file in files.Count > 0 ? files : PlugIns.Select(p => Path.Combine(folder, p)).ToList())
            {
                foreach (Type type in Assembly.LoadFrom(file).GetTypes().Where(t => typeof(IMPlugin).IsAssignableFrom(t) && !t.IsAbstract))
                {
                    IMPlugin plugin = (IMPlugin)Activator.CreateInstance(type);
                    if (!plugin.FilterMonitor())
                    {
                        Console.WriteLine(type.FullName + ": not for this machine");
                        continue;
                    }
                    plugin.InitMonitorObjects();
                    running.Add(plugin);
                    foreach (IMonitorObject monitor in plugin.MonitorObjects)
                    {
                        monitor.LoadValues(store);
                        bool start = monitor._monitorStatus == MonitorEnums.MonitorStatus.ENABLE || monitor._monitorStatus == MonitorEnums.MonitorStatus.INITIAL_SELECTED;
                        Console.WriteLine(type.FullName + ": " + monitor._monitorName + " (" + monitor._monitorStatus + ")"
                            + (start ? ", started: " + monitor.StartMonitor() : ""));
                    }
                }
            }

            Thread.Sleep(seconds < 0 ? Timeout.Infinite : seconds * 1000);
            foreach (IMonitorObject monitor in running.SelectMany(p => p.MonitorObjects))
            {
                monitor.StopMonitor();
            }
            return 0;
        }

        /// <summary>The main program's texts in the UI language, else in English, as its App loads them.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void LoadTexts()
        {
            System.Windows.Application application = new System.Windows.Application();
            System.Windows.ResourceDictionary texts = new System.Windows.ResourceDictionary();
            try
            {
                texts.Source = new Uri("pack://application:,,,/CareCenter;component/Resource/MUI/" + CultureInfo.CurrentUICulture.Parent.Name.ToLower() + ".xaml");
            }
            catch (Exception)
            {
                texts.Source = new Uri("pack://application:,,,/CareCenter;component/Resource/MUI/en.xaml");
            }
            application.Resources.MergedDictionaries.Add(texts);
        }
    }
}
