/*
 * Entry point of the uninstaller. It first limits DLL loading to the System32 search path and
 * stops if that fails. It then opens a temporary log and checks whether the process holds
 * administrator rights. Without them, it launches a second, elevated copy of itself through the
 * shell and deletes its own log. With them, it runs the App user interface in this process.
 */
using Intel.DSA.CommonCore.Helpers;
using DSAInstallerCore;
using System;
using System.ComponentModel;
using System.Runtime.Versioning;
using System.IO;
using System.Diagnostics;
using System.Reflection;
using System.Security.Principal;

namespace DSAUninstaller {
    [SupportedOSPlatform("windows")]
    internal class Uninstaller {
        [STAThread]
        public static void Main() {
            //Enforce DLL integrity first
            var setDefaultDllDirectoriesErr = InstallationHelpers.SetDefaultDllDirectoriesToSystem32Search();

            string tempLogFilePath = HelperMethods.SetLogFile("Intel®_Driver_&_Support_Assistant_Uninstaller.log");
            HelperMethods.LogMessage("Starting DSAUninstaller");

            // The failure is logged only after SetLogFile, so it reaches the log file; the process
            // then ends without showing any UI.
            if (setDefaultDllDirectoriesErr != null) {
                HelperMethods.LogMessage($"Setting Default DLL directories failed: {setDefaultDllDirectoriesErr}");
                HelperMethods.LogMessage("Exiting since system DLL integrity cannot be enforced.");
                return;
            }

            // Starts as false so that a failed check falls through to the relaunch path rather
            // than running the UI without rights.
            bool isRunningAsAdmin = false;
            try {
                isRunningAsAdmin = IsProcessRunningAsAdmin();
            } catch (Exception e) {
                HelperMethods.LogMessage($"Failed to determine if process is running as admin {e}");
                HelperMethods.LogMessage("Assuming process is not running as admin");
            }

            if (!isRunningAsAdmin) {
                HelperMethods.LogMessage("Not running as admin, restarting...");
                try {
                    // On success the elevated copy carries on alone, so this instance only removes
                    // its temporary log and returns. Errors from the delete are ignored.
                    RestartAsAdmin();

                    try {
                        File.Delete(tempLogFilePath);
                    } catch { }
                } catch (UserRefusedElevationException) {
                    HelperMethods.LogMessage("User refused elevation request.");
                } catch (Exception e) {
                    HelperMethods.LogMessage($"Restart as administrator failed: {e}");
                    HelperMethods.LogMessage("Exited");
                }
            } else {
                try {
                    // Reached only when already elevated; Run blocks until the application closes,
                    // and any exception it raises is logged.
                    var app = new App();
                    app.InitializeComponent();
                    app.Run();
                }
                catch (Exception e)
                {
                    HelperMethods.LogMessage($"Exception starting app: {e}");
                }
            }
        }

        /// <summary>
        /// Uses UseShellExecute with the runas verb to relaunch the executing assembly elevated,
        /// and does not wait for it. A Win32Exception with the refusal code becomes
        /// UserRefusedElevationException; other Win32 errors are rethrown. A null or already-exited
        /// process is reported as a plain Exception.
        /// </summary>
        private static void RestartAsAdmin() {
            var startInfo = new ProcessStartInfo {
                UseShellExecute = true,
                WorkingDirectory = Environment.CurrentDirectory,
                FileName = Assembly.GetExecutingAssembly().Location,
                Verb = "runas"
            };
            Process process;
            try {
                process = Process.Start(startInfo);
            } catch (Win32Exception e) {
                if (e.NativeErrorCode == CommonConstants.USER_REFUSED_ELEVATION_CODE) {
                    throw new UserRefusedElevationException();
                }
                throw;
            }
            if (process == null) {
                throw new Exception("Failed to restart process: Null Process.Start result");
            }
            if (process.HasExited) {
                throw new Exception("Failed to restart process: Already exited");
            }
        }

        /// <summary>
        /// Private marker type, so Main can tell a declined prompt apart from other start failures.
        /// </summary>
        private class UserRefusedElevationException : Exception {
            public UserRefusedElevationException() : base() { }
        }

        /// <summary>
        /// Under UAC a filtered token is not in the Administrators role, so this is true only for
        /// an elevated process.
        /// </summary>
        private static bool IsProcessRunningAsAdmin() {
            WindowsIdentity identity = WindowsIdentity.GetCurrent();
            WindowsPrincipal principal = new WindowsPrincipal(identity);
            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }
    }
}
