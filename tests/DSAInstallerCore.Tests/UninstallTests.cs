/*
 * Runs the uninstall controller against a registry and file tree seeded for each test, once with a
 * bundle script that exits 0 and once with one that exits 3. SeedInstalledDsa builds the installed
 * state before Uninstall is called. AssertDsaRemoved then checks what both outcomes must leave:
 * the DSA keys gone, only InstallationId kept, and one user file left.
 */
using System.Diagnostics;
using System.IO;
using System.Xml.Linq;
using Intel.DSA.CommonCore.Enums;
using Intel.DSA.CommonCore.Helpers;
using Intel.DSA.CommonCore.Models.Telemetry;
using Microsoft.Win32;

namespace DSAInstallerCore.Tests
{
    /// <summary>
    /// The whole uninstall, as the program runs it, on a DSA installed on the stand-in Windows.
    /// </summary>
    [Collection(COLLECTION)]
    public class UninstallTests : WindowsStandInTest
    {
        private const string BUNDLE = "{11111111-2222-3333-4444-555555555555}";
        private const string MSI_PRODUCT = "{AAAAAAAA-BBBB-CCCC-DDDD-EEEEEEEEEEEE}";
        private const string RUN_KEY = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";
        private const string INSTALLATION_ID = "3f2c1a9e-0000-4000-8000-000000000001";

        /// <summary>
        /// Path of the file the bundle script writes its arguments to, so the test can see how the
        /// bundle was called.
        /// </summary>
        private string _bundleArgs;
        private string _dsaDirectory;
        private string _usersFile;
        private string _downloadsDirectory;

        [Fact]
        public void Uninstall_RemovesTheInstalledDsa_AndRecordsTheResult()
        {
            SeedInstalledDsa(bundleExitStatus: 0);
            string service = Path.Combine(NewFolder("service"), "DSAService");
            // /bin/sleep is copied under the name DSAService so that a running process carries
            // that name. Started with 60, it is still running when HasExited is checked unless the
            // uninstall ends it.
            File.Copy("/bin/sleep", service);
            using Process serviceProcess = Process.Start(service, "60");

            InstallerBootstrapperResult result = HelperMethods.RunOnlyOneProcessOnComputer(new InstallationTelemetryDetails(), new UninstallController().Uninstall);

            Assert.Equal(TelemetryAction.Success, result.TelemetryAction);
            Assert.Equal((int)TelemetryCommonExitCodes.Success, result.ExitCode);
            // The script wrote "$@" here, so this checks only the leading arguments the bundle
            // received.
            Assert.StartsWith("/uninstall /quiet ", File.ReadAllText(_bundleArgs));
            Assert.True(serviceProcess.HasExited);
            AssertDsaRemoved();

            // Exactly one event log line is expected, tab-separated into source, level, event id
            // and an XML payload.
            string[] entry = Assert.Single(File.ReadAllLines(Path.Combine(Root, "EventLog", "Application.log"))).Split('\t');
            Assert.Equal(new[] { "DSAService", "Information", ((int)TelemetryEventIds.AppUninstall).ToString() }, entry[..3]);
            Assert.Equal(result.ResultDetail, XElement.Parse(entry[3]).Element(XName.Get("Result", "https://www.vendor.example")).Value);
        }

        [Fact]
        public void Uninstall_OfAFailingBundle_GivesAnErrorNamingItsExitCodeAndVersion_AndRemovesTheRest()
        {
            SeedInstalledDsa(bundleExitStatus: 3);

            InstallerBootstrapperResult result = new UninstallController().Uninstall(new InstallationTelemetryDetails());

            Assert.Equal(TelemetryAction.Error, result.TelemetryAction);
            // The detail is the GenericError code, a slash, then the bundle's exit status 3 and
            // the seeded version 25.1.9.6.
            Assert.Equal($"{(int)TelemetryCommonExitCodes.GenericError}/Exit code: 3, version: 25.1.9.6", result.ResultDetail);
            // Cleanup beyond the bundle is still expected when the bundle fails.
            AssertDsaRemoved();
        }

        private void SeedInstalledDsa(int bundleExitStatus)
        {
            // The script writes its arguments to a file named after itself plus .args ($0.args),
            // then exits with the given status.
            string bundle = TestEnvironment.WriteScript(Path.Combine(NewFolder("Package Cache"), "Intel-Driver-and-Support-Assistant-Installer.sh"),
                $"echo \"$@\" > \"$0.args\"\nexit {bundleExitStatus}");
            _bundleArgs = bundle + ".args";
            Seed(UNINSTALL_KEY + BUNDLE, "BundleUpgradeCode", new[] { DSA_UPGRADE_CODE }, RegistryValueKind.MultiString);
            Seed(UNINSTALL_KEY + BUNDLE, "BundleCachePath", bundle);
            Seed(UNINSTALL_KEY + BUNDLE, "BundleVersion", "25.1.9.6");
            Seed(UNINSTALL_KEY + MSI_PRODUCT, "DisplayName", DSA_DISPLAY_NAME);
            Seed(UNINSTALL_KEY + MSI_PRODUCT, "DisplayVersion", "25.1.9.6");
            SeedKey(SERVICES_KEY + "DSAService");
            SeedKey(SERVICES_KEY + "DSAUpdateService");
            Seed(DSA_KEY, "InstallationId", INSTALLATION_ID);
            Seed(DSA_KEY, "Version", "25.1.9.6");
            Seed(RUN_KEY, "DSATray", "DSATray.exe");

            _dsaDirectory = NewFolder("DSA");
            NewFile(_dsaDirectory, "Data/data-en.zip");
            NewFile(_dsaDirectory, "Logs/Service/Service1.log");
            // notes.txt is the one file in the DSA folder that must survive.
            _usersFile = NewFile(_dsaDirectory, "Data/notes.txt");
            _downloadsDirectory = NewFolder("UserDownloads");
            NewFile(_downloadsDirectory, "Downloads/driver.exe");
            Seed(SETTINGS_KEY, "DsaDirectory", _dsaDirectory);
            Seed(SETTINGS_KEY, "DownloadsDirectory", _downloadsDirectory);
        }

        private void AssertDsaRemoved()
        {
            Assert.False(KeyExists(UNINSTALL_KEY + BUNDLE));
            Assert.False(KeyExists(UNINSTALL_KEY + MSI_PRODUCT));
            Assert.False(KeyExists(SERVICES_KEY + "DSAService"));
            Assert.False(KeyExists(SERVICES_KEY + "DSAUpdateService"));
            Assert.False(KeyExists(SETTINGS_KEY));
            // Only DSATray was seeded under Run in this fresh root, so no value may remain.
            Assert.Empty(Hklm.OpenSubKey(RUN_KEY).GetValueNames());
            Assert.Equal(new[] { "InstallationId" }, Hklm.OpenSubKey(DSA_KEY).GetValueNames());
            Assert.Equal(INSTALLATION_ID, Hklm.OpenSubKey(DSA_KEY).GetValue("InstallationId"));
            Assert.Equal(new[] { _usersFile }, Directory.GetFiles(_dsaDirectory, "*", SearchOption.AllDirectories));
            // GetFileSystemEntries throws if the folder is missing, so the downloads folder must
            // stay while its contents go.
            Assert.Empty(Directory.GetFileSystemEntries(_downloadsDirectory));
        }
    }
}
