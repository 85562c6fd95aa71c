/*
 * Confirms with the user first, then reads telemetry details from the command-line arguments and
 * hands them, together with UninstallController.Uninstall, to
 * HelperMethods.RunOnlyOneProcessOnComputer on a worker thread. The returned result's
 * TelemetryAction, or the type of a caught exception, chooses a single closing message that is
 * logged, shown and followed by Shutdown.
 */
using DSAInstallerCore;
using Intel.DSA.CommonCore.Controllers.Telemetry;
using Intel.DSA.CommonCore.Enums;
using Intel.DSA.CommonCore.Helpers;
using Intel.DSA.CommonCore.Models.Exceptions;
using System;
using System.Runtime.Versioning;
using System.Threading.Tasks;
using System.Windows;

namespace DSAUninstaller {
    /// <summary>
    /// Asks whether to uninstall DSA, uninstalls it one process at a time, and shows the result.
    /// </summary>
    [SupportedOSPlatform("windows")]
    public partial class App : Application {
        private const string PRODUCT_NAME = "Intel® Driver & Support Assistant";

        private async void Application_Startup(object sender, StartupEventArgs e) {
            // Any answer other than Yes ends the app before telemetry details are read or anything
            // is removed.
            if (MessageBox.Show($"Do you want to uninstall {PRODUCT_NAME}?", PRODUCT_NAME, MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes) {
                HelperMethods.LogMessage("User declined the uninstall.");
                Shutdown();
                return;
            }

            // Every branch below assigns message exactly once, so the log line and dialog after
            // the try always have text to show.
            string message;
            try {
                var installationTelemetryDetails = new InstallationTelemetryController(new LoggingHelper()).GetDetailsFromArgs(e.Args);
                // Off the UI thread: RecordEvent awaits without ConfigureAwait, so waiting for it here would deadlock.
                InstallerBootstrapperResult result = await Task.Run(() =>
                    HelperMethods.RunOnlyOneProcessOnComputer(installationTelemetryDetails, new UninstallController().Uninstall));
                // Any TelemetryAction other than Success counts as a partial uninstall, and
                // ResultDetail is appended to explain it.
                message = result.TelemetryAction == TelemetryAction.Success
                    ? $"{PRODUCT_NAME} has been uninstalled."
                    : $"{PRODUCT_NAME} could not be uninstalled completely: {result.ResultDetail}";
            } catch (Exception ex) when (ex is TimeoutException || ex is NewMutexTimeoutException) {
                HelperMethods.LogMessage($"Another uninstaller is running: {ex}");
                message = $"Another uninstaller of {PRODUCT_NAME} is already running.";
            } catch (Exception ex) {
                HelperMethods.LogMessage($"Uninstall failed with exception: {ex}");
                message = $"{PRODUCT_NAME} could not be uninstalled: {ex.Message}";
            }

            // The final message is logged on all three outcomes, not only on failure.
            HelperMethods.LogMessage(message);
            MessageBox.Show(message, PRODUCT_NAME, MessageBoxButton.OK, MessageBoxImage.Information);
            Shutdown();
        }
    }
}
