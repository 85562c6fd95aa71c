using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using System.Threading;
using Intel.DSA.CommonCore.Enums;
using Intel.DSA.CommonCore.Helpers;
using Intel.DSA.CommonCore.Models.Exceptions;
using Intel.DSA.CommonCore.Models.Telemetry;

namespace DSAInstallerCore
{
    /// <summary>
    /// Helper methods for DSAUninstall.exe.
    /// </summary>
    [SupportedOSPlatform("windows")]
    public static class HelperMethods
    {
        private static string _logFilePath = null;

        /// <summary>
        /// Sets the location and name of the log file that will be written to.
        /// </summary>
        /// <param name="fileName">The name of the log file.</param>
        /// <returns>Logfile path.</returns>
        public static string SetLogFile(string fileName)
        {
            // The random segment keeps names distinct when two runs start in the same second, e.g.
            // "setup.log" becomes "setup_<yyyyMMddHHmmss>_<random>.log".
            var name = Path.GetFileNameWithoutExtension(Path.GetRandomFileName());
            fileName = $"{Path.GetFileNameWithoutExtension(fileName)}_{DateTime.Now.ToString("yyyyMMddHHmmss")}_{name}{Path.GetExtension(fileName)}";

            // The log goes next to the executable, not the current working directory.
            _logFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fileName);

            return _logFilePath;
        }

        /// <summary>
        /// Logs messages with time stamps to <see cref="_logFilePath"/>, or to the console when no log file is set.
        /// </summary>
        /// <param name="message"></param>
        public static void LogMessage(string message)
        {
            try
            {
                var dateTime = DateTime.Now;
                var logValue = $"{dateTime.ToString("MM/dd/yyyy HH:mm:ss K")}\t{message}";

                if (_logFilePath != null)
                {
                    File.AppendAllText(_logFilePath, logValue + Environment.NewLine);
                    TraceWriteLineWrapper(logValue);
                }
                else
                {
                    TraceWriteLineWrapper(logValue);
                    Console.WriteLine(logValue);
                }
            }
            catch (Exception ex)
            {
                // Any logging failure is swallowed so logging never throws to the caller; the
                // fallback writes the raw message without a timestamp.
                TraceWriteLineWrapper(message);
                TraceWriteLineWrapper($"Trying to write the previous message failed with {ex}");
                Console.WriteLine(message);
                Console.WriteLine($"Trying to write the previous message failed with {ex}");
            }
        }

        private static void TraceWriteLineWrapper(string message)
        {
        }
        /// <summary>
        /// Deletes the .exe used to install the DSA Update.
        /// </summary>
        /// <param name="installerFilepath"></param>
        public static bool DeleteInstaller(string installerFilepath)
        {
            // A null path means there is nothing to delete, which counts as success.
            if (installerFilepath == null)
            {
                return true;
            }

            try
            {
                if (InstallerExists(installerFilepath))
                {
                    File.Delete(installerFilepath);
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Run with mutex a function that will run up to 10 secs until throws a mutex exception to avoid multiple process of the app
        /// </summary>
        /// <param name="installationTelemetryDetails"></param>
        /// <param name="main">Function</param>
        public static InstallerBootstrapperResult RunOnlyOneProcessOnComputer(InstallationTelemetryDetails installationTelemetryDetails, Func<InstallationTelemetryDetails, InstallerBootstrapperResult> main)
        {
            //Open a mutex. The name of the mutex should contain the GUID assigned to this Guid attribute.
            string assemblyGUIDString = ((GuidAttribute)Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(GuidAttribute), false).GetValue(0)).Value;
            // The Global\ prefix puts the mutex in the machine-wide namespace, so instances in
            // every user session contend for the same lock, not just those in one session.
            var mutexName = @"Global\" + @"{" + assemblyGUIDString + @"}";

            // Everyone gets full control so a process running under another account can open and
            // wait on a mutex that a different account created.
            var allowEveryoneRule =
                    new MutexAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null),
                                            MutexRights.FullControl, AccessControlType.Allow);
            var securitySettings = new MutexSecurity();
            securitySettings.AddAccessRule(allowEveryoneRule);

            using (var mutex = MutexAcl.Create(false, mutexName, out var createdNew, securitySettings))
            {
                var hasHandle = false;
                try
                {
                    try
                    {
                        hasHandle = mutex.WaitOne(10000, false);
                        if (hasHandle == false)
                        {
                            // A timeout when this call created the mutex raises a distinct
                            // exception from the usual case where another process already held it.
                            if (createdNew)
                            {
                                throw new NewMutexTimeoutException();
                            }
                            throw new TimeoutException();
                        }
                    }
                    catch (AbandonedMutexException)
                    {
                        // An abandoned mutex means the previous owner exited without releasing it;
                        // ownership still passes to this thread, so it must be counted as held and
                        // released below.
                        hasHandle = true;
                    }

                    // main runs while the mutex is held; the finally block releases it even if
                    // main throws.
                    return main(installationTelemetryDetails);
                }
                finally
                {
                    // ReleaseMutex throws if this thread does not own the mutex, so release only
                    // after a successful wait or an abandoned acquisition.
                    if (hasHandle)
                    {
                        mutex.ReleaseMutex();
                    }
                }
            }
        }
        /// <summary>
        /// Checks if the installer exists at the given location
        /// </summary>
        /// <param name="installerFilepath"></param>
        /// <returns></returns>
        private static bool InstallerExists(string installerFilepath)
        {
            return File.Exists(installerFilepath);
        }

        /// <summary>
        /// Runs the setup .exe file That updates the DSA
        /// </summary>
        /// <param name="installerPath"></param>
        /// <param name="installationTelemetryDetails"></param>
        /// <returns></returns>
        public static int RunInstaller(string installerPath, InstallationTelemetryDetails installationTelemetryDetails)
        {
            return RunInstallerInternal(installerPath, installationTelemetryDetails);
        }

        /// <summary>
        /// Runs the setup .exe file That updates the DSA
        /// </summary>
        /// <param name="installerPath"></param>
        /// <param name="installationTelemetryDetails"></param>
        /// <param name="currentProcessId"></param>
        /// <returns></returns>
        public static int RunInstaller(string installerPath, InstallationTelemetryDetails installationTelemetryDetails, int currentProcessId)
        {
            // This adds to the caller's object, which must not be null here, though
            // RunInstallerInternal accepts null.
            installationTelemetryDetails.CallingProcessIdFilters.Add(currentProcessId);
            return RunInstallerInternal(installerPath, installationTelemetryDetails);
        }

        private static int RunInstallerInternal(string installerPath, InstallationTelemetryDetails installationTelemetryDetails)
        {
            // The silent-install switches always come first; any extra arguments follow after a
            // single space.
            const string SILENT_INSTALL_ARGS = "-install -q -norestart";
            var arguments = new StringBuilder(SILENT_INSTALL_ARGS);

            if (installationTelemetryDetails != null && !string.IsNullOrEmpty(installationTelemetryDetails.CommandLineArgs))
            {
                arguments.Append($" {installationTelemetryDetails.CommandLineArgs}");
            }

            try
            {
                using (Process updateProcess = new Process())
                {
                    updateProcess.StartInfo.FileName = installerPath;
                    updateProcess.StartInfo.Arguments = arguments.ToString();

                    // Start returning false is reported as a dedicated exit code, not an
                    // exception.
                    if (!updateProcess.Start())
                    {
                        return (int)TelemetryCommonExitCodes.InstallerProcessStartFalse;
                    }

                    // This blocks with no timeout; the installer's exit code is returned
                    // unchanged.
                    updateProcess.WaitForExit();
                    return updateProcess.ExitCode;
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a missing file or an error while waiting, surfaces as
                // RunInstallException.
                throw new RunInstallException(ex);
            }
        }
    }
}
