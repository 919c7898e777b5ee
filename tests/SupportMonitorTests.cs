/*
 * Runs the support monitor plug-in through repeated host starts against a local registration
 * service, checking the OOBE registration upload and the boot-counting reminder. Each test starts
 * from emptied OEM and Windows NT registry keys holding a fixed build number, brand and model, and
 * from empty OOBE and registration folders. Dispose puts back the process-wide proxy, the
 * certificate callback, the folders and the registry. The tests call Boot several times and check
 * what each start leaves in the shared DataHelper and on disk.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using CareCenter.Tests.Helpers;
using MonitorControlLib;
using MonitorDataHelper;
using RegistrationService;
using Xunit;

namespace CareCenter.Tests
{
    /// <summary>
    /// The support monitor plug-in as the monitor host runs it, on a Windows 10 (RS3 or later)
    /// machine, which uploads through the REST API, against the stand-in registration service.
    /// </summary>
    [Collection("Machine")]
    public class SupportMonitorTests : IDisposable
    {
        private static readonly string ProgramData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
        private static readonly string OobeInfo = Environment.SystemDirectory + @"\oobe\Info";
        private static readonly string RegistrationFolder = ProgramData + @"\OEM\Gateway Registration";
        private readonly string _work = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        /// <summary>
        /// Saves and deletes both keys, then writes only the three values these tests use; Dispose
        /// restores the saved keys.
        /// </summary>
        private readonly MachineRegistry _registry = new MachineRegistry(@"SOFTWARE\OEM", @"SOFTWARE\Microsoft\Windows NT")
            .Set(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion", "CurrentBuildNumber", "19045")
            .Set(@"SOFTWARE\OEM\Metadata", "Brand", "Gateway")
            .Set(@"SOFTWARE\OEM\CareCenter", "Model", "Commercial");
        private readonly DataHelper _store = new DataHelper();
        /// <summary>
        /// Captured at construction so Dispose can restore the default proxy that Service replaces.
        /// </summary>
        private readonly IWebProxy _proxy = WebRequest.DefaultWebProxy;

        public SupportMonitorTests()
        {
            foreach (string folder in new[] { OobeInfo, RegistrationFolder })
            {
                if (Directory.Exists(folder)) Directory.Delete(folder, true);
            }
            Directory.CreateDirectory(OobeInfo);
        }

        public void Dispose()
        {
            // Both settings are static for the whole process, so they are reset before the next
            // test in the collection runs.
            ServicePointManager.ServerCertificateValidationCallback = null;
            WebRequest.DefaultWebProxy = _proxy;
            foreach (string folder in new[] { OobeInfo, RegistrationFolder, _work })
            {
                if (Directory.Exists(folder)) Directory.Delete(folder, true);
            }
            _registry.Dispose();
        }

        /// <summary>One start of the monitor host: the plug-in's monitors get their values and start.</summary>
        private ACCSupportMonitor.MonitorPlugin Boot()
        {
            ACCSupportMonitor.MonitorPlugin plugin = new ACCSupportMonitor.MonitorPlugin();
            // FilterMonitor must accept this machine; then each monitor loads from the same _store
            // that the assertions read later, and each must start.
            Assert.True(plugin.FilterMonitor());
            plugin.InitMonitorObjects();
            foreach (IMonitorObject monitor in plugin.MonitorObjects)
            {
                monitor.LoadValues(_store);
                Assert.True(monitor.StartMonitor());
            }
            return plugin;
        }

        private RegistrationServer Service()
        {
            RegistrationServer service = new RegistrationServer(_work) { Country = Alririo.CareCenter.ACCUtilities.Tools.GetCountry() };
            // The lookup host is reached through the stand-in as the proxy; its certificate is trusted.
            WebRequest.DefaultWebProxy = new WebProxy(service.ProxyUrl, true);
            // The callback accepts a certificate only when its hash string equals the service
            // certificate's thumbprint.
            ServicePointManager.ServerCertificateValidationCallback = (s, certificate, chain, errors) => certificate.GetCertHashString() == service.Certificate.Thumbprint;
            // Only the user choices and the session key are written here; userdata.blob is left to
            // each test, because whether it exists and what it holds decide what is sent.
            File.WriteAllText(OobeInfo + @"\userchoices.xml", "<UserChoices/>");
            File.WriteAllBytes(OobeInfo + @"\sessionkey.blob", new byte[] { 1, 2, 3 });
            return service;
        }

        [Fact]
        public void UploadsTheOobeRegistrationOnceAndWritesItsMarker()
        {
            using (RegistrationServer service = Service())
            {
                // Without the user data nothing is sent; the next start, which finds it, sends it.
                Boot();
                Assert.Equal(0, service.Registrations.Count);
                Assert.False(File.Exists(RegistrationFolder + @"\NoNeedSendOOBE.dat"));
                File.WriteAllBytes(OobeInfo + @"\userdata.blob", new byte[] { 9, 8, 7 });
                Boot();

                // Waits up to 20 seconds for the upload, which must come on the create call, be
                // accepted, and carry the same three bytes and the brand set in the registry.
                Assert.True(service.Registrations.TryTake(out Registration received, 20000));
                Assert.Equal("api/oobe/create", received.Call);
                Assert.True(received.Accepted, received.Reason);
                Assert.Equal(new byte[] { 9, 8, 7 }, received.UserData);
                Assert.Equal("Gateway", received.Brand);
                // After acceptance, a copy of the user data and the NoNeedSendOOBE marker are both
                // expected in the registration folder.
                Assert.True(File.Exists(RegistrationFolder + @"\userdata.blob"));
                Assert.True(File.Exists(RegistrationFolder + @"\NoNeedSendOOBE.dat"));

                // A third start, with the marker present, must set the OOBE monitor to FINISHED
                // and send nothing more.
                Boot();
                Assert.Equal("FINISHED", _store.GetRegistryKeyValue("PluginName_MonitorOOBE", DataHelper.StatusValueName));
                Assert.Equal(0, service.Registrations.Count);
            }
        }

        [Fact]
        public void ARefusedRegistrationWritesNoMarker()
        {
            using (RegistrationServer service = Service())
            {
                // An empty user data file is still sent, and the service is expected to refuse it;
                // the refusal must leave no marker behind.
                File.WriteAllBytes(OobeInfo + @"\userdata.blob", new byte[0]);
                Boot();

                Assert.True(service.Registrations.TryTake(out Registration received, 20000));
                Assert.False(received.Accepted);
                Assert.False(File.Exists(RegistrationFolder + @"\NoNeedSendOOBE.dat"));
            }
        }

        [Fact]
        public void TheReminderCountsBootsUntilTheSixth()
        {
            // Before each of boots one to six the reminder is not yet FINISHED, and after boot n
            // its RebootCount equals n.
            for (int boot = 1; boot <= 6; boot++)
            {
                Assert.NotEqual("FINISHED", _store.GetRegistryKeyValue("PluginName_MonitorRemindRegister", DataHelper.StatusValueName));
                Boot();
                Assert.Equal(boot, _store.GetRegistryKeyValue("PluginName_MonitorRemindRegister", "RebootCount"));
            }
            // After the sixth start the reminder is FINISHED with ShouldRemind at 0, and a seventh
            // start leaves the count at 6.
            Assert.Equal("FINISHED", _store.GetRegistryKeyValue("PluginName_MonitorRemindRegister", DataHelper.StatusValueName));
            Assert.Equal(0, _store.GetRegistryKeyValue("PluginName_MonitorRemindRegister", "ShouldRemind"));
            Boot();
            Assert.Equal(6, _store.GetRegistryKeyValue("PluginName_MonitorRemindRegister", "RebootCount"));
        }
    }
}
