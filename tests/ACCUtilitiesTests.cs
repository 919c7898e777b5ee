/*
 * Checks the Care Center utility classes from the outside: AES round trips of strings and files,
 * analytics hits caught by a local HTTP server set as the process-wide proxy, brand, model and
 * install path read from a temporary OEM registry branch, INI values written and read back, and
 * FileDownload driving SharpBits jobs against a local server. The classes in the "Machine"
 * collection change machine- or process-wide state such as registry values and
 * WebRequest.DefaultWebProxy, and xUnit runs the tests of one collection one at a time, never in
 * parallel with each other.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using Alririo.CareCenter.ACCUtilities;
using CareCenter.Tests.Helpers;
using Microsoft.Win32;
using SharpBits.Base;
using Xunit;
using static Alririo.CareCenter.Plugin.ACCPlugin;

namespace CareCenter.Tests
{
    public class AESTests
    {
        [Fact]
        public void EncryptsAndDecryptsStringsAndFiles()
        {
            AES aes = new AES();
            // EncryptData takes bytes and gives a string, which DecryptData turns back into the
            // original text.
            string cipher = aes.EncryptData(System.Text.Encoding.UTF8.GetBytes("Setting"));
            Assert.NotEqual("Setting", cipher);
            Assert.Equal("Setting", aes.DecryptData(cipher));

            // GetTempFileName creates an empty file for EncryptStringToFile to fill; the check
            // below makes sure no tag name is left readable in it.
            string file = Path.GetTempFileName();
            Assert.True(aes.EncryptStringToFile("<Settings><GUID>g</GUID></Settings>", file));
            Assert.DoesNotContain("GUID", File.ReadAllText(file));
            Assert.Equal("<Settings><GUID>g</GUID></Settings>", aes.DecryptFileToString(file));
            File.Delete(file);
        }
    }

    [Collection("Machine")]
    public class AnalyticsTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test and disposes it afterwards, so the proxy in
        /// use before a test is put back after every test that replaces it.
        /// </summary>
        private readonly IWebProxy _proxy = WebRequest.DefaultWebProxy;

        public void Dispose()
        {
            WebRequest.DefaultWebProxy = _proxy;
        }

        [Fact]
        public void ClientSendsOneHitWithKeyIndexAndActionNames()
        {
            // A consumer model's Care Center sends to its own hosts.
            using (new MachineRegistry(@"SOFTWARE\OEM").Set(@"SOFTWARE\OEM\CareCenter", "Model", "Consumer"))
            using (LocalHttpServer proxy = new LocalHttpServer(r => "GIF"))
            {
                // With the local server as the default proxy, each request the analytics code
                // makes reaches it with the full target URL, which is why Target starts with the
                // analytics host.
                WebRequest.DefaultWebProxy = new WebProxy(proxy.Url);
                GAFactory.IGA client = new GAFactory().CreateGAClient(GADefine.KeyName.Tune_up);
                client.SendData(GADefine.ActionName.Disk_Cleaner, GADefine.ActionValue.Clean);

                // Next gives the next captured request; the Next(500) below must come back null,
                // so one SendData makes exactly one hit.
                RegistrationService.HttpRequest hit = proxy.Next();
                Assert.StartsWith("http://www.google-analytics.com/__utm.gif?", hit.Target);
                // The 1 in both parts is the key's index, as the 2 handed to the old sender below
                // appears there instead.
                Assert.Contains("utme=8(1!Disk_Cleaner)9(1!Clean)", hit.Target);
                Assert.Contains("&utmhn=www.home-plugin-", hit.Target);
                Assert.Null(proxy.Next(500));
            }
        }

        [Fact]
        public void UnknownKeyGivesNoClient()
        {
            Assert.Null(new GAFactory().CreateGAClient(GADefine.KeyName.NULL));
        }

        [Fact]
        public void OldSenderPicksItsHostByPluginType()
        {
            using (LocalHttpServer proxy = new LocalHttpServer(r => "GIF"))
            {
                WebRequest.DefaultWebProxy = new WebProxy(proxy.Url);
                // Traced by the checks below: index 2 goes into utme, PluginType.CHECKUP picks the
                // checkup host, and "user" shows up as ".user;" in the URL.
                new Analytics().Send("Checkup", "Scan", "user", 2, PluginType.CHECKUP, false);

                RegistrationService.HttpRequest hit = proxy.Next();
                Assert.Contains("utme=8(2!Checkup)9(2!Scan)", hit.Target);
                Assert.Contains("&utmhn=www.checkup-host", hit.Target);
                Assert.Contains(".user;", hit.Target);
            }
        }
    }

    [Collection("Machine")]
    public class EnvironmentTests
    {
        [Fact]
        public void BrandModelAndInstallPathComeFromTheOemRegistry()
        {
            using (new MachineRegistry(@"SOFTWARE\OEM")
                .Set(@"SOFTWARE\OEM\Metadata", "Brand", "Gateway Inc.")
                .Set(@"SOFTWARE\OEM\CareCenter", "Model", "Commercial"))
            {
                // The brand comes back without its trailing " Inc.", and the Commercial model maps
                // to ModelType.ACtC while its string form stays "Commercial".
                Assert.Equal("Gateway", CheckEnvironment.Instance.CheckBrand());
                Assert.Equal(ModelType.ACtC, CheckEnvironment.Instance.CheckModelType());
                Assert.Equal("Commercial", CheckEnvironment.Instance.CheckModelTypeStr());
                EnvironmentHelper helper = new EnvironmentHelper();
                Assert.Equal("Gateway", helper.GetCurrentBrandName());
                Assert.EndsWith(@"Gateway\ControlCenter\", helper.GetInstallPath());
            }
            // With no Metadata brand set, the brand falls back to the default one, a model of "NB"
            // counts as a consumer model, and the install path uses the default brand's folder.
            using (new MachineRegistry(@"SOFTWARE\OEM").Set(@"SOFTWARE\OEM\CareCenter", "Model", "NB"))
            {
                Assert.Equal("alririo", CheckEnvironment.Instance.CheckBrand());
                Assert.Equal(ModelType.ConsumerModel, CheckEnvironment.Instance.CheckModelType());
                Assert.EndsWith(@"Alririo\Care Center\", new EnvironmentHelper().GetInstallPath());
            }
        }

        [Fact]
        public void UserCompetenceReadsAndCountsOemValues()
        {
            using (MachineRegistry reg = new MachineRegistry(@"SOFTWARE\OEM"))
            {
                // In a branch without these values, ACCSTD counts as never launched and SWA as not
                // yet launched.
                Assert.False(UserCompetence.IsLauncedACCSTD());
                Assert.True(UserCompetence.IsFirstTimeLaunchSWA());
                reg.Set(@"SOFTWARE\OEM\CareCenter", "ACCSTD_Launched", "1").Set(@"SOFTWARE\OEM\CareCenter", "FirstLaunchSWA", "0");
                Assert.True(UserCompetence.IsLauncedACCSTD());
                Assert.False(UserCompetence.IsFirstTimeLaunchSWA());

                // The calls are counted: the first three return false and the fourth returns true.
                Assert.False(UserCompetence.IsNeedToDoSelfUpgrade());
                Assert.False(UserCompetence.IsNeedToDoSelfUpgrade());
                Assert.False(UserCompetence.IsNeedToDoSelfUpgrade());
                Assert.True(UserCompetence.IsNeedToDoSelfUpgrade());
            }
        }

        [Fact]
        public void FirmwareMarkerReadFailureIsReportedAsError()
        {
            // When reading the firmware marker fails, the section header and key still appear,
            // with ERROR as the value.
            Assert.Equal("[FUB],FUB=ERROR,", FUB.GetFUBString());
        }

        [Fact]
        public void IniValuesAreWrittenAndReadBack()
        {
            ReadWriteIni ini = new ReadWriteIni();
            string path = ReadWriteIni.GetIniPath(ReadWriteIni.IniLocation.System);
            // The real system INI is saved and deleted so the test starts with no file, and the
            // finally block puts it back whatever the asserts do.
            byte[] saved = File.Exists(path) ? File.ReadAllBytes(path) : null;
            File.Delete(path);
            try
            {
                Assert.Equal("", ini.GetIni("BackupNotify", "NotifyCreateDFB", ReadWriteIni.IniLocation.System));
                ini.WriteIni("BackupNotify", "NotifyCreateDFB", "DONE", ReadWriteIni.IniLocation.System);
                ini.WriteIni("Main", "AutoUpdate", "true", ReadWriteIni.IniLocation.System);
                // Writing NotifyCreateDFB a second time replaces its line rather than adding one:
                // the file ends with two section headers and two keys, four lines in all, and
                // section and key names match regardless of case.
                ini.WriteIni("BackupNotify", "NotifyCreateDFB", "AGAIN", ReadWriteIni.IniLocation.System);
                Assert.Equal("AGAIN", ini.GetIni("BackupNotify", "NotifyCreateDFB", ReadWriteIni.IniLocation.System));
                Assert.Equal("true", ini.GetIni("main", "autoupdate", ReadWriteIni.IniLocation.System));
                Assert.Equal(4, File.ReadAllLines(path).Length);
            }
            finally
            {
                File.Delete(path);
                if (saved != null)
                {
                    File.WriteAllBytes(path, saved);
                }
            }
        }
    }

    public class FileDownloadTests
    {
        [Fact]
        public void DownloadsAFileIntoTheGivenFolder()
        {
            // Just over a mebibyte, so the poll below can catch the job before half of it has
            // arrived; midway is set only after ResumeAllJob has run.
            string payload = "payload of /files/pack.zip" + new string('x', 1 << 20);
            ManualResetEvent midway = new ManualResetEvent(false);
            using (LocalHttpServer server = new LocalHttpServer(r => payload, midway))
            {
                string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
                Directory.CreateDirectory(folder);
                FileDownload download = new FileDownload();
                download.InitFileDownload("test-" + Guid.NewGuid());
                ManualResetEvent done = new ManualResetEvent(false);
                download.OnJobTransferred += (s, e) => done.Set();
                download.OnJobTransferring += (s, e) => { };

                // The last segment of the URL becomes the file name in the folder, as the check on
                // pack.zip shows.
                download.CreateDownload(new List<string> { server.Url + "files/pack.zip" }, folder, out string jobId);
                download.Resume(jobId);
                // Halfway through, the transfers are suspended and resumed.
                for (int waited = 0; download.GetJobBytesTransferred(jobId) < (ulong)payload.Length / 2 && waited < 10000; waited += 10)
                {
                    Thread.Sleep(10);
                }
                // The restart happens while the job is mid-transfer, yet the file read below must
                // equal the whole payload; each wait gives up after 10 seconds.
                download.ResumeAllJob();
                midway.Set();

                Assert.True(done.WaitOne(10000));
                Assert.Equal(payload, File.ReadAllText(Path.Combine(folder, "pack.zip")));

                // The completed job stays in the list; resuming all still starts a new one.
                done.Reset();
                download.CreateDownload(new List<string> { server.Url + "files/next.zip" }, folder, out jobId);
                download.ResumeAllJob();
                Assert.True(done.WaitOne(10000));
                Assert.True(File.Exists(Path.Combine(folder, "next.zip")));
                Directory.Delete(folder, true);
            }
        }
    }
}
