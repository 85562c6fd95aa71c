/*
 * Checks how UninstallController removes DSA from the machine: running bundle uninstallers and
 * msiexec, and deleting and stopping services. It also covers deleting installer, service,
 * settings and autostart registry entries. The folder tests delete DSA folders and downloads while
 * keeping unrelated files and keys.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Intel.DSA.CommonCore.Controllers.Computer;

namespace DSAInstallerCore.Tests
{
    [Collection(COLLECTION)]
    public class UninstallControllerRemoveTests : WindowsStandInTest
    {
        private const string MSI_PRODUCT = "{AAAAAAAA-BBBB-CCCC-DDDD-EEEEEEEEEEEE}";
        private const string RUN_KEY = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";

        private readonly UninstallController _controller = new UninstallController();

        [Fact]
        public void RunUninstallers_RunsEachBundleQuietly_AndReportsAFailingExitStatusWithItsVersion()
        {
            string cache = NewFolder("Package Cache");
            // This bundle writes the arguments it was run with into a file named after itself plus
            // .args.
            string bundle = TestEnvironment.WriteScript(Path.Combine(cache, "bundle.sh"), "echo \"$@\" > \"$0.args\"");
            string failingBundle = TestEnvironment.WriteScript(Path.Combine(cache, "failing-bundle.sh"), "exit 3");

            // One failing bundle makes the whole call return false.
            Assert.False(_controller.RunUninstallers(new List<string> { bundle, failingBundle }, new List<string> { "1.0", "2.0" }, out var failureMessages));

            // StartsWith is used because a log path follows /log.
            Assert.StartsWith("/uninstall /quiet /log ", File.ReadAllText(bundle + ".args"));
            // Only the failing bundle is reported, paired with the version at its index in the
            // version list.
            Assert.Equal(new[] { "Exit code: 3, version: 2.0" }, failureMessages);
        }

        [Fact]
        public void UninstallProductCodesViaMsiExec_RemovesTheProduct_AndFailsForOneNotInstalled()
        {
            Seed(UNINSTALL_KEY + MSI_PRODUCT, "DisplayName", DSA_DISPLAY_NAME);

            // Uninstalling a registered product succeeds with no messages and removes its
            // uninstall entry.
            Assert.True(_controller.UninstallProductCodesViaMsiExec(new List<string> { MSI_PRODUCT }, new List<string> { "4.0" }, out var failureMessages));
            Assert.Empty(failureMessages);
            Assert.False(KeyExists(UNINSTALL_KEY + MSI_PRODUCT));

            // On the second run the product is no longer installed, so msiexec fails; the message
            // gives its exit code and the version.
            Assert.False(_controller.UninstallProductCodesViaMsiExec(new List<string> { MSI_PRODUCT }, new List<string> { "4.0" }, out failureMessages));
            Assert.Matches("^MSI exit code: [0-9]+, version: 4.0$", Assert.Single(failureMessages));
        }

        [Fact]
        public void UninstallService_DeletesTheServiceThroughScExe()
        {
            SeedKey(SERVICES_KEY + "DSAUpdateService");

            // Returns true, and the service's key under Services is gone.
            Assert.True(_controller.UninstallService("DSAUpdateService"));
            Assert.False(KeyExists(SERVICES_KEY + "DSAUpdateService"));
        }

        [Fact]
        public void StopDsaService_EndsTheRunningService()
        {
            SeedKey(SERVICES_KEY + "DSAService");
            string service = Path.Combine(NewFolder("service"), "DSAService");
            // A copy of sleep named DSAService runs as a process with that name for up to 60
            // seconds.
            File.Copy("/bin/sleep", service);
            using Process process = Process.Start(service, "60");

            _controller.StopDsaService();

            // StopDsaService must have ended the process well before sleep would return.
            Assert.True(process.WaitForExit(5000));
        }

        [Fact]
        public void DeleteInstallerAndServiceRegistryKeys_LeaveNoneOfThemButOtherProductsComponents()
        {
            var productCodes = new List<string> { MSI_PRODUCT };
            var encodedProductCodes = new List<string> { MsiController.EncodeGuid(new Guid(MSI_PRODUCT)) };
            const string COMPONENTS_KEY = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\UserData\S-1-5-18\Components\";
            SeedKey(@"SOFTWARE\Classes\Installer\Dependencies\" + MSI_PRODUCT);
            SeedKey(@"SOFTWARE\Classes\Installer\Products\" + encodedProductCodes[0] + @"\SourceList");
            SeedKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\UpgradeCodes\bd4b022e5ea82e9409aefb747d8e310d");
            // This component's value name is the packed product code, while the one seeded next
            // has the value name other.
            Seed(COMPONENTS_KEY + "0A1B2C", encodedProductCodes[0], @"C:\Program Files (x86)\Intel\Driver and Support Assistant\DSATray.exe");
            Seed(COMPONENTS_KEY + "3D4E5F", "other", @"C:\Program Files\Other\Other.exe");
            SeedKey(UNINSTALL_KEY + MSI_PRODUCT);
            SeedKey(SERVICES_KEY + "DSAService");
            SeedKey(SERVICES_KEY + "DSAUpdateService");
            // Both existence checks are asserted true first, so the false results after deletion
            // show real removal.
            Assert.True(_controller.InstallerRegistryKeysExist(productCodes, encodedProductCodes));
            Assert.True(_controller.ServiceKeysExist());

            _controller.DeleteInstallerRegistryKeys(productCodes, encodedProductCodes);
            _controller.DeleteServiceRegistryKeys();

            Assert.False(_controller.InstallerRegistryKeysExist(productCodes, encodedProductCodes));
            Assert.False(_controller.ServiceKeysExist());
            // The component of the other product survives the deletion.
            Assert.True(KeyExists(COMPONENTS_KEY + "3D4E5F"));
        }

        [Fact]
        public void DeleteDsaRegistryValuesTrayAutoStartAndSettings_KeepTheInstallationIdAndOtherAutoStarts()
        {
            Seed(DSA_KEY, "InstallationId", "3f2c1a9e-0000-4000-8000-000000000001");
            Seed(DSA_KEY, "Version", "25.1");
            Seed(SETTINGS_KEY, "DsaDirectory", Root);
            Seed(RUN_KEY, "DSATray", "DSATray.exe");
            Seed(RUN_KEY, "OtherTray", "OtherTray.exe");

            _controller.DeleteDsaRegistryValues();
            _controller.DeleteTrayAutoStart();
            _controller.DeleteDsaRegistrySettings();

            // DeleteDsaRegistryValues keeps InstallationId while removing Version.
            Assert.Equal(new[] { "InstallationId" }, Hklm.OpenSubKey(DSA_KEY).GetValueNames());
            // Only the DSATray autostart entry is removed from Run.
            Assert.Equal(new[] { "OtherTray" }, Hklm.OpenSubKey(RUN_KEY).GetValueNames());
            // DeleteDsaRegistrySettings removes the whole settings key.
            Assert.False(KeyExists(SETTINGS_KEY));
        }

        [Fact]
        public void DeleteDsaProgramFilesDirs_DeletesTheCurrentAndOldDsaFolders()
        {
            // Here the Program Files folder is "": the DSA folders are under the current folder.
            string previousDirectory = Environment.CurrentDirectory;
            string programFiles = NewFolder("Program Files");
            // Changing the current folder affects the whole process, so it is restored in finally
            // even when an assertion fails.
            Environment.CurrentDirectory = programFiles;
            try
            {
                NewFile(programFiles, "Intel/Driver and Support Assistant/DSATray.exe");
                NewFile(programFiles, "Intel Driver and Support Assistant/DSATray.exe");
                string otherProgram = NewFile(programFiles, "Intel/Other/Other.exe");

                _controller.DeleteDsaProgramFilesDirs();

                // Both DSA folders, the current one and the older top-level one, are gone, and
                // only the other program's file is left.
                Assert.Equal(new[] { otherProgram }, Directory.GetFiles(programFiles, "*", SearchOption.AllDirectories));
            }
            finally
            {
                Environment.CurrentDirectory = previousDirectory;
            }
        }

        [Fact]
        public void CleanDsaDirectory_DeletesTheDsaFilesAndDownloads_AndKeepsOtherFiles()
        {
            string dsa = NewFolder("DSA");
            // The DsaDirectory setting points CleanDsaDirectory at this folder.
            Seed(SETTINGS_KEY, "DsaDirectory", dsa);
            NewFile(dsa, "Data/data-en.zip");
            string usersFile = NewFile(dsa, "Data/notes.txt");
            NewFile(dsa, "Logs/Service/Service1.log");
            NewFile(dsa, "Logs/Service/sysinfo.json");
            NewFile(dsa, "Logs/Local/Tray1.log");
            NewFile(dsa, "Logs/Local/Installs/dd_vcredist_x86_1.log");
            NewFile(dsa, "Downloads/driver.exe");

            _controller.CleanDsaDirectory();

            // Only the notes file remains, and the next assertion shows that Data is the one
            // folder left, so the Logs and Downloads trees are removed entirely.
            Assert.Equal(new[] { usersFile }, Directory.GetFiles(dsa, "*", SearchOption.AllDirectories));
            Assert.Equal(new[] { Path.Combine(dsa, "Data") }, Directory.GetDirectories(dsa, "*", SearchOption.AllDirectories));
        }

        [Fact]
        public void CleanDownloadsDirectory_DeletesTheDownloadsFolderOfTheSetting()
        {
            string downloads = NewFolder("UserDownloads");
            // DownloadsDirectory names the folder whose Downloads subfolder is deleted.
            Seed(SETTINGS_KEY, "DownloadsDirectory", downloads);
            NewFile(downloads, "Downloads/driver.exe");
            string usersFile = NewFile(downloads, "notes.txt");

            _controller.CleanDownloadsDirectory();

            // The Downloads folder itself is gone, not just its file, while notes.txt beside it
            // stays.
            Assert.Equal(new[] { usersFile }, Directory.GetFileSystemEntries(downloads, "*", SearchOption.AllDirectories));
        }
    }
}
