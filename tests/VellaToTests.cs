/*
 * Tests the tune-up junk-file cleaner, the size formatting and the startup loading against files
 * and registry entries that each test creates. The fixture points XDG_DATA_HOME and
 * XDG_CONFIG_HOME into a fresh temp folder and restores them in Dispose. The tests lay out temp
 * files, browser caches and browser settings under that folder, while MachineRegistry supplies the
 * uninstall, ChromeHTML and Run entries and puts the machine's own back afterwards. Each expected
 * size is the sum of the byte counts of the files the test writes.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using Alririo.CareCenter.ACCTuneUpPlg;
using CareCenter.Tests.Helpers;
using Microsoft.Win32;
using VellaTo;
using Xunit;

namespace CareCenter.Tests
{
    /// <summary>The junk-file pieces of the tune-up monitors, on a user data folder the test makes.</summary>
    [Collection("Machine")]
    public class CleanJunkFileTests : IDisposable
    {
        private readonly string _data = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        /// <summary>
        /// Dispose restores these values; a null one leaves the variable unset again, since setting
        /// a variable to null removes it.
        /// </summary>
        private readonly string _oldData = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
        private readonly string _oldConfig = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");

        public CleanJunkFileTests()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", _data);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(_data, "config"));
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", _oldData);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _oldConfig);
            if (Directory.Exists(_data)) Directory.Delete(_data, true);
        }

        /// <summary>
        /// Named File, so it hides System.IO.File inside this class and the file calls below are
        /// written out in full. It creates the folder, writes the given number of zero bytes, and
        /// sets the write and access times that many days back.
        /// </summary>
        private static string File(string folder, string name, int bytes, int writtenDaysAgo, int accessedDaysAgo)
        {
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, name);
            System.IO.File.WriteAllBytes(path, new byte[bytes]);
            System.IO.File.SetLastWriteTime(path, DateTime.Now.AddDays(-writtenDaysAgo));
            System.IO.File.SetLastAccessTime(path, DateTime.Now.AddDays(-accessedDaysAgo));
            return path;
        }

        [Fact]
        public void TempFilesUnusedForSevenDaysAreCountedAndCleaned()
        {
            string temp = Path.Combine(_data, "Temp");
            // old.tmp and setup\old.log are old by both times, while written.tmp was written a day
            // ago and read.tmp read a day ago. Only the first two are expected to count, 1000 +
            // 500 = 1500 bytes, so a recent write or a recent access alone keeps a file.
            string old = File(temp, "old.tmp", 1000, 10, 10);
            string oldInFolder = File(Path.Combine(temp, "setup"), "old.log", 500, 30, 30);
            string written = File(temp, "written.tmp", 300, 1, 10);
            string read = File(temp, "read.tmp", 200, 10, 1);

            Assert.Equal(1500, CleanJunkFileManager.Instance.GetTempFileSize());
            Assert.True(CleanJunkFileManager.Instance.CleanTempFolder());

            Assert.False(System.IO.File.Exists(old));
            // The whole setup folder is expected to be gone, not just its file.
            Assert.False(Directory.Exists(Path.GetDirectoryName(oldInFolder)));
            Assert.True(System.IO.File.Exists(written));
            Assert.True(System.IO.File.Exists(read));
        }

        [Fact]
        public void BrowserCachesAreFoundFromTheirSettingsAndCleaned()
        {
            string cache = Path.Combine(_data, "custom cache");
            // Chrome's cache is the Cache and Media Cache folders under the folder the launch
            // command names, 4096 + 1024 bytes.
            File(Path.Combine(cache, "Cache"), "data_1", 4096, 0, 0);
            File(Path.Combine(cache, "Media Cache", "f_01"), "index", 1024, 0, 0);
            // Firefox's cache under a parent directory of the user's choice, beside a file of theirs.
            string parent = Path.Combine(_data, "firefox parent");
            File(Path.Combine(parent, "Cache"), "entry", 2048, 0, 0);
            string own = File(parent, "own.txt", 100, 0, 0);
            string profile = Path.Combine(_data, "config", "Mozilla", "Firefox");
            Directory.CreateDirectory(Path.Combine(profile, "Profiles", "p.default"));
            // profiles.ini points at the profile, and its prefs.js sets the cache parent directory
            // that the Firefox lookup is expected to follow.
            System.IO.File.WriteAllText(Path.Combine(profile, "profiles.ini"), "[Profile0]\nPath=Profiles/p.default\n");
            System.IO.File.WriteAllText(Path.Combine(profile, "Profiles", "p.default", "prefs.js"), "user_pref(\"browser.cache.disk.parent_directory\", \"" + parent + "\");\n");
            const string uninstall = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
            // Chrome and Firefox are listed by display name and publisher in the 64-bit uninstall
            // key, beside an unrelated entry in the WOW6432node key; both keys start out empty.
            using (new MachineRegistry(uninstall, @"SOFTWARE\WOW6432node\Microsoft\Windows\CurrentVersion\Uninstall")
                .Set(uninstall + @"\Google Chrome", "DisplayName", "Google Chrome")
                .Set(uninstall + @"\Google Chrome", "Publisher", "Google LLC")
                .Set(uninstall + @"\Mozilla Firefox", "DisplayName", "Mozilla Firefox (x64 en-US)")
                .Set(uninstall + @"\Mozilla Firefox", "Publisher", "Mozilla")
                .Set(@"SOFTWARE\WOW6432node\Microsoft\Windows\CurrentVersion\Uninstall\Other", "DisplayName", "Other"))
            using (new MachineRegistry(Registry.ClassesRoot, "ChromeHTML")
                .Set(@"ChromeHTML\shell\open\command", "", "\"chrome.exe\" --disk-cache-dir=\"" + cache + "\" -- \"%1\""))
            {
                Assert.Equal(new[] { Path.Combine(cache, "Cache"), Path.Combine(cache, "Media Cache") }, CleanJunkFileManager.Instance.GetChromeCachePath());
                Assert.Equal(new[] { Path.Combine(parent, "Cache") }, CleanJunkFileManager.Instance.GetFirefoxCachePath());
                // 4096 + 1024 + 2048 = 7168; own.txt beside Firefox's Cache is not counted.
                Assert.Equal(7168, CleanJunkFileManager.Instance.GetBrowserCacheSize());
                Assert.True(CleanJunkFileManager.Instance.ClearBrowserCache());
                // Clearing empties each cache folder, the f_01 subfolder of Media Cache included,
                // but keeps the folders themselves and the user's own.txt.
                Assert.Empty(Directory.GetFileSystemEntries(Path.Combine(cache, "Cache")));
                Assert.Empty(Directory.GetFileSystemEntries(Path.Combine(cache, "Media Cache")));
                Assert.Empty(Directory.GetFileSystemEntries(Path.Combine(parent, "Cache")));
                Assert.True(System.IO.File.Exists(own));
            }
        }

        [Fact]
        public void SizesArePresentedInTheirUnit()
        {
            // Zero bytes reads 0KB and anything under a kilobyte reads <1KB; small extra amounts
            // do not show, so 3 MiB plus 4096 bytes gives 3MB and 1536 MiB plus 2048 bytes gives
            // 1.5GB.
            Assert.Equal("0KB", Present(0));
            Assert.Equal("<1KB", Present(100));
            Assert.Equal("512KB", Present(512 * 1024));
            Assert.Equal("3MB", Present(3 * 1024 * 1024 + 4096));
            Assert.Equal("1.5GB", Present(1536L * 1024 * 1024 + 2048));
        }

        /// <summary>
        /// Joins the Smaller, Size and Unit parts of the result into the string that is shown.
        /// </summary>
        private static string Present(long bytes)
        {
            SizePresent size = SmartTuneUpUtilities.ConvertSizePresent(bytes, 2);
            return size.Smaller + size.Size + size.Unit;
        }

        [Fact]
        public void StartupLoadingCountsTheRunEntriesThatAreOn()
        {
            const string run = @"Software\Microsoft\Windows\CurrentVersion\Run";
            const string approved = @"Software\Microsoft\Windows\CurrentVersion\Explorer\StartupApproved\Run";
            using (MachineRegistry user = new MachineRegistry(Registry.CurrentUser, run, approved))
            {
                // Writes seventeen Run entries; App3 and App4 also get four-byte approval values
                // that differ in their first byte, and the others get none.
                for (int i = 0; i < 17; i++)
                {
                    user.Set(run, "App" + i, "app" + i + ".exe");
                }
                user.Set(approved, "App3", new byte[] { 3, 0, 0, 0 }, RegistryValueKind.Binary);
                user.Set(approved, "App4", new byte[] { 2, 0, 0, 0 }, RegistryValueKind.Binary);
                StartupPerfManager manager = new StartupPerfManager();
                // The collection passed by ref already holds one placeholder entry when it reaches
                // ShowStartupAppData.
                ObservableCollection<StartupPerfData> apps = new ObservableCollection<StartupPerfData> { new StartupPerfData() };
                manager.ShowStartupAppData(ref apps);
                StartupLoading loading = new StartupLoading { CurrentLoaing = manager.CalCurrentStartupLoading(apps), TotalLoading = manager.CalTotalStartupLoading(apps) };

                // The total is expected to count all 17 Run entries, while the score is expected
                // to be 16.
                Assert.Equal(17, loading.TotalLoading);
                Assert.Equal(16, loading.StartupLoadingScore);
            }
        }
    }
}
