/*
 * Checks the telemetry code that reads and writes the machine. It covers choosing the source
 * environment from settings and keeping the installation id in the registry. It also covers
 * writing an uninstall event as XML into the Application event log.
 */
using System;
using System.IO;
using System.Xml.Linq;
using Intel.DSA.CommonCore.Controllers.Computer;
using Intel.DSA.CommonCore.Controllers.Telemetry;
using Intel.DSA.CommonCore.Enums;
using Intel.DSA.CommonCore.Models.Telemetry;

namespace DSAInstallerCore.Tests
{
    [Collection(COLLECTION)]
    public class TelemetryStandInTests : WindowsStandInTest
    {
        private readonly InstallationTelemetryController _telemetry = new InstallationTelemetryController(new LoggingHelper());

        [Fact]
        public void GetSourceEnvironment_IsProductionUnlessTheDataEnvironmentFlagAndAValidSettingSayOtherwise()
        {
            var settings = new TelemetrySettingsReadController(new LoggingHelper(), new RegistryController());
            // A SourceEnvironment setting on its own is ignored; without DataEnvironment the
            // result stays Production.
            Seed(SETTINGS_KEY, "SourceEnvironment", "2");
            Assert.Equal(SourceEnvironment.Production, settings.GetSourceEnvironment());

            Seed(SETTINGS_KEY, "DataEnvironment", "1");
            // With DataEnvironment set to 1, the same setting of 2 now selects Dev.
            Assert.Equal(SourceEnvironment.Dev, settings.GetSourceEnvironment());

            // An out-of-range number, or a name instead of a number, falls back to Production.
            Seed(SETTINGS_KEY, "SourceEnvironment", "9");
            Assert.Equal(SourceEnvironment.Production, settings.GetSourceEnvironment());
            Seed(SETTINGS_KEY, "SourceEnvironment", "Dev");
            Assert.Equal(SourceEnvironment.Production, settings.GetSourceEnvironment());
        }

        [Fact]
        public void GetOrGenerateInstallationId_CreatesAValidId_AndReturnsItNextTime()
        {
            // With no id stored yet, one is generated. It must parse as a hyphenated GUID, comes
            // back on the next call, and is stored as InstallationId under DSA_KEY.
            string installationId = _telemetry.GetOrGenerateInstallationId();

            Assert.True(Guid.TryParseExact(installationId, "D", out _));
            Assert.Equal(installationId, _telemetry.GetOrGenerateInstallationId());
            Assert.Equal(installationId, Hklm.OpenSubKey(DSA_KEY).GetValue("InstallationId"));
        }

        [Fact]
        public void GetInstallationId_RefusesAnInvalidId_AndSetInstallationIdStoresTheFirstOneAndReplacesAValidOne()
        {
            Assert.True(_telemetry.SetInstallationId("3f2c1a9e-0000-4000-8000-000000000003"));
            Assert.Equal("3f2c1a9e-0000-4000-8000-000000000003", _telemetry.GetInstallationId());

            Seed(DSA_KEY, "InstallationId", "not an id");
            // A stored value that is not a GUID makes GetInstallationId throw instead of returning
            // it.
            Assert.Throws<Exception>(() => _telemetry.GetInstallationId());

            Seed(DSA_KEY, "InstallationId", "3f2c1a9e-0000-4000-8000-000000000001");
            // Setting over a valid id succeeds, and the uppercase input is read back in lowercase.
            Assert.True(_telemetry.SetInstallationId("3F2C1A9E-0000-4000-8000-000000000002"));
            Assert.Equal("3f2c1a9e-0000-4000-8000-000000000002", _telemetry.GetInstallationId());
        }

        [Fact]
        public void RecordAppUninstall_WritesOneDsaServiceEventWithTheEventXml_AndNothingForAnEmptyResult()
        {
            XNamespace ns = "https://www.vendor.example";
            Seed(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion", "ProductName", "Windows 11 Pro");
            Seed(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion", "CurrentBuild", "26100");
            new UninstallController().InitializeDsaEventLog();
            var telemetryController = new TelemetryController(new DcaTelemetry(), "25.1.9.6");

            // A result of only whitespace writes no entry; the Single assertion below proves that
            // only the second call wrote one.
            telemetryController.RecordAppUninstall(" ", TelemetryInstallerType.Uninstaller);
            telemetryController.RecordAppUninstall("0/", TelemetryInstallerType.Uninstaller);

            string[] entry = Assert.Single(File.ReadAllLines(Path.Combine(Root, "EventLog", "Application.log"))).Split('\t');
            // The first three tab-separated fields are the source, the entry type and the
            // AppUninstall event id; the fourth field is the event XML.
            Assert.Equal(new[] { "DSAService", "Information", ((int)TelemetryEventIds.AppUninstall).ToString() }, entry[..3]);
            var uninstallEvent = XElement.Parse(entry[3]);
            Assert.Equal("0/", uninstallEvent.Element(ns + "Result").Value);
            Assert.Equal("25.1.9.6", uninstallEvent.Element(ns + "DSAVersion").Value);
            // The OS description and build come from the Windows NT CurrentVersion values seeded
            // above.
            Assert.Equal("Windows 11 Pro", uninstallEvent.Element(ns + "OS").Element(ns + "Description").Value);
            Assert.Equal("26100", uninstallEvent.Element(ns + "OS").Element(ns + "Build").Value);
        }
    }
}
