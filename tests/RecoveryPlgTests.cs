/*
 * Checks the recovery plug-in's module metadata and its CommUtils helpers. A module built in
 * memory is written to XML, plain or encrypted, and then read back field by field. The path,
 * period, preload status and validation conversions are checked by round trips, and one test
 * checks that a folder move which meets an existing file throws an IOException and leaves that
 * file alone.
 */
using System.IO;
using Alririo.CareCenter.ACCRecoveryPlg;
using Xunit;

namespace CareCenter.Tests
{
    public class ModuleMetaDataTests
    {
        /// <summary>
        /// Builds a module with one install process, one reinstall process and one registry item,
        /// so each list read back has an entry at index 0; Delete is never set and is expected
        /// false after the round trip.
        /// </summary>
        private static ModuleMetaData Module()
        {
            ModuleMetaData module = new ModuleMetaData
            {
                ModulePN = "DR.ABCDE.0042", Lang = "en", ModuleVersion = "1.0.2", ModuleTimeout = 600,
                InstallPeriod = INSTALLPERIOD.FIRSTBOOT, AutoRun = true, Reboot = true,
                Type_Name = "Driver", Type_PN = "D01", Module_Name = "Audio: Realtek", Module_GUID = "{1234}"
            };
            module.AddProcess(0, 30, "setup.exe", "/s", "0", INSTALLPERIOD.FIRSTBOOT);
            module.AddReinstallProcess(0, 60, "reinstall.exe", "/quiet");
            module.AddRegItem(0, "Realtek Audio", "6.0", true, VALIDATIONMETHOD.METHOD_REGISTRY);
            return module;
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void WritesAndReadsBackTheModuleXml(bool encrypted)
        {
            string file = Path.GetTempFileName();
            Module().WriteXMLFile(file, encrypted);
            // The plain form must contain the text ModuleInfo and the encrypted form must not,
            // which shows the flag changes what is written.
            Assert.Equal(!encrypted, File.ReadAllText(file).Contains("ModuleInfo"));

            // The reading constructor is given the same flag as the writer.
            ModuleMetaData read = new ModuleMetaData(file, encrypted);
            Assert.Equal("DR.ABCDE.0042", read.ModulePN);
            Assert.Equal(600, read.ModuleTimeout);
            Assert.Equal(INSTALLPERIOD.FIRSTBOOT, read.InstallPeriod);
            Assert.True(read.AutoRun && read.Reboot && !read.Delete);
            Assert.Equal("setup.exe", ((ModuleMetaData.Process)read.ProcessList[0]).Exec);
            Assert.Equal("/quiet", ((ModuleMetaData.Process)read.ReinstallProcessList[0]).Params);
            Assert.Equal(VALIDATIONMETHOD.METHOD_REGISTRY, ((ModuleMetaData.RegItem)read.RegItemList[0]).Validation);
            // TruePath is expected to be the DRV folder under the preload autorun path, joined
            // with the module name after ConvertInvalidFileName, which the test applies itself to
            // the name with its colon.
            Assert.Equal(@"C:\OEM\Preload\AutorunX\DRV\" + CommUtils.ConvertInvalidFileName("Audio: Realtek"), read.TruePath);
            File.Delete(file);
        }
    }

    public class RecoveryCommUtilsTests
    {
        [Fact]
        public void MapsInstallPathsToThePreloadImage()
        {
            // Paths under the Windows folder map to $$, other paths on C: map to $1 with the rest
            // kept, a path on another drive comes back unchanged, and %RELATIVE_PATH% becomes the
            // current folder.
            Assert.Equal(@"\Preload\$oem$\$$\System32\drv.sys", CommUtils.GetOEMPreloadPath(@"C:\Windows\System32\drv.sys"));
            Assert.Equal(@"\Preload\$oem$\$1\OEM\Tools", CommUtils.GetOEMPreloadPath(@"C:\OEM\Tools"));
            Assert.Equal(@"D:\Other", CommUtils.GetOEMPreloadPath(@"D:\Other"));
            Assert.Equal(@".\tool.exe", CommUtils.ConvertPath(@"%RELATIVE_PATH%\tool.exe"));
        }

        [Fact]
        public void CopyingAFolderWithoutOverwriteKeepsTheFilesOfItsSubfolders()
        {
            string source = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            string destination = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(Path.Combine(source, "sub"));
            // Both trees hold sub\a.txt, so the clash lies one level below the folders that are
            // passed in.
            Directory.CreateDirectory(Path.Combine(destination, "sub"));
            File.WriteAllText(Path.Combine(source, "sub", "a.txt"), "new");
            File.WriteAllText(Path.Combine(destination, "sub", "a.txt"), "kept");

            Assert.Throws<IOException>(() => CommUtils.MoveFolder(source, destination, true, false));
            Assert.Equal("kept", File.ReadAllText(Path.Combine(destination, "sub", "a.txt")));
            Directory.Delete(source, true);
            Directory.Delete(destination, true);
        }

        [Fact]
        public void PeriodStatusAndValidationTextsRoundTrip()
        {
            // Each of the four periods, MULTIPLE included, must come back unchanged from the text
            // GetPeriodString gives for it.
            foreach (INSTALLPERIOD period in new[] { INSTALLPERIOD.NO, INSTALLPERIOD.SCD_WINPE, INSTALLPERIOD.LPCD_POSTOOBE, INSTALLPERIOD.MULTIPLE })
            {
                Assert.Equal(period, CommUtils.ReadPeriod(CommUtils.GetPeriodString(period)));
            }
            // Text that names no period gives UNDEFINED instead of throwing.
            Assert.Equal(INSTALLPERIOD.UNDEFINED, CommUtils.ReadPeriod("Sometime"));
            Assert.Equal(PRELOADSTATUS.ALAUNCHX_DONE, CommUtils.ReadPreloadStatus(CommUtils.GetPreloadStatusString(PRELOADSTATUS.ALAUNCHX_DONE)));
            Assert.Equal(VALIDATIONMETHOD.METHOD_WMI, CommUtils.ReadValidation(CommUtils.GetValidationString(VALIDATIONMETHOD.METHOD_WMI)));
        }
    }
}
