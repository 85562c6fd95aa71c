/*
 * Checks the installer helpers: how exit codes are classified and how name=value arguments are
 * read. It also checks that RunInstaller passes its arguments to the installer and returns the
 * installer's exit code, and that LoggingHelper messages reach the log file.
 */
using System;
using System.IO;
using Intel.DSA.CommonCore.Enums;
using Intel.DSA.CommonCore.Helpers;
using Intel.DSA.CommonCore.Models.Telemetry;

namespace DSAInstallerCore.Tests
{
    public class InstallerHelpersTests
    {
        [Fact]
        public void ExitCodes_AreClassifiedAsSuccessCancelledOrDiskFull()
        {
            Assert.True(InstallationHelpers.IsInstallerSuccessExitCode(0));
            Assert.True(InstallationHelpers.IsInstallerSuccessExitCode(InstallationHelpers.ERROR_SUCCESS_REBOOT_REQUIRED));
            Assert.False(InstallationHelpers.IsInstallerSuccessExitCode(1));
            Assert.True(InstallationHelpers.IsInstallerCanceledExitCode(InstallationHelpers.USER_CANCELLED_INSTALL_EXIT_CODE));
            Assert.False(InstallationHelpers.IsInstallerCanceledExitCode(0));
            // 0x80070070 is above int.MaxValue, so unchecked is needed to cast it to the negative
            // int it becomes.
            Assert.True(InstallationHelpers.IsDiskFullExitCode(unchecked((int)0x80070070)));
            Assert.False(InstallationHelpers.IsDiskFullExitCode(0));
        }

        [Fact]
        public void GetArgValue_TakesTheFirstValueInAnyCase_AndGetArgValuesTakesAll()
        {
            // Both CALLINGPROCESSID entries match the argument name regardless of case, and
            // GetArgValue returns the first one, 12.
            string[] args = { "-q", "CALLINGPROCESSID=12", "callingProcessId=34", "DsaToVersion=" };

            Assert.Equal("12", InstallationHelpers.GetArgValue(CommonConstants.CALLING_PROCESS_ID_ARGNAME, args));
            // A name with no matching argument gives null from GetArgValue and an empty list from
            // GetArgValues.
            Assert.Null(InstallationHelpers.GetArgValue("DsaAction", args));
            Assert.Equal(new[] { "12", "34" }, InstallationHelpers.GetArgValues(CommonConstants.CALLING_PROCESS_ID_ARGNAME, args));
            Assert.Empty(InstallationHelpers.GetArgValues("DsaAction", args));
        }

        [Fact]
        public void RunInstaller_PassesTheSilentArgsTelemetryDetailsAndCallingProcessId_AndReturnsTheExitStatus()
        {
            var folder = Directory.CreateTempSubdirectory("dsa-installer-").FullName;
            // The script records its arguments in args.txt beside itself and exits with 7, so the
            // returned value can be traced to the script.
            var installer = TestEnvironment.WriteScript(Path.Combine(folder, "IDSAInstaller.sh"), "echo \"$@\" > \"$(dirname \"$0\")/args.txt\"\nexit 7");
            var details = new InstallationTelemetryDetails(SourceEnvironment.Dev, TelemetryInvokedProgramName.DsaUninstaller, TelemetryRequestInitiator.User);

            Assert.Equal(7, HelperMethods.RunInstaller(installer, details, 4242));
            // The expected line is the silent flags, then the three telemetry details by name,
            // then callingProcessId; Trim drops the newline that echo adds.
            Assert.Equal("-install -q -norestart DsaSourceEnvironment=Dev DsaInvokedProgramName=DsaUninstaller DsaRequestInitiator=User callingProcessId=4242",
                File.ReadAllText(Path.Combine(folder, "args.txt")).Trim());

            Assert.True(HelperMethods.DeleteInstaller(installer));
            Assert.False(File.Exists(installer));
            Directory.Delete(folder, true);
        }

        [Fact]
        public void LoggingHelper_WritesThroughLogMessageIntoTheLogFile()
        {
            string logFile = HelperMethods.SetLogFile("DSAInstallerCore.Tests.log");

            new LoggingHelper().TraceError("uninstall failed", "exit code 3", GetType());

            // The line in the file carries the caller's type and a colon, then the message and
            // data joined by a space.
            Assert.Contains($"{GetType()}: uninstall failed exit code 3", File.ReadAllText(logFile));
        }
    }
}
