/*
 * Removes an installed DSA product from a Windows machine and reports how complete the removal
 * was. Uninstall drives the whole process. It stops the tray process and both services, then finds
 * product codes and cached bundle executables through several registry searches. It runs those
 * uninstallers and MsiExec and deletes the services. Finally it deletes installer and service
 * keys, registry values and settings, and cleans the program, data, log and download folders.
 * Product codes and encoded product codes gathered early are shared by the later deletion and
 * verification steps. Folder locations must be read from the settings key before that key is
 * deleted.
 */
using Intel.DSA.CommonCore.Controllers.Computer;
using Intel.DSA.CommonCore.Controllers.Telemetry;
using Intel.DSA.CommonCore.Enums;
using Intel.DSA.CommonCore.Helpers;
using Intel.DSA.CommonCore.Models.Telemetry;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Versioning;
using System.ServiceProcess;
using System.Text.RegularExpressions;

namespace DSAInstallerCore
{
    /// <summary>
    /// The attribute tells the platform analyzer that the registry, ServiceController and EventLog
    /// calls made here are only reached on Windows.
    /// </summary>
    [SupportedOSPlatform("windows")]
    public class UninstallController
    {
        /// <summary>
        /// Compared as this exact braced string against BundleUpgradeCode values and also parsed
        /// once into DSA_UPGRADE_CODE_GUID, so both forms must describe the same code.
        /// </summary>
        private const string DSA_UPGRADE_CODE = "{e220b4db-8ae5-49e2-90ea-bf47d7e813d0}";
        /// <summary>
        /// On a 64-bit OS every Uninstall search here uses the WOW6432Node view; on a 32-bit OS it
        /// uses the native path. Both end in a backslash because callers append a subkey name
        /// directly, as in registryProductPath + productCode.
        /// </summary>
        private const string UNINSTALL_PATH_32_BIT_PROGRAMS = @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall\";
        private const string UNINSTALL_PATH = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\";
        /// <summary>
        /// Has no trailing backslash. GetInstallerKeys passes it as a parent path, and
        /// SearchForOrphanedDependentProductCodes inserts the separator itself.
        /// </summary>
        public const string DEPENDENT_INSTALLERS_PATH_PREFIX = @"SOFTWARE\Classes\Installer\Dependencies";
        /// <summary>
        /// Ends in a backslash so that the registry controller searches can place an encoded
        /// product code between it and the SourceList suffixes.
        /// </summary>
        public const string PRODUCT_INSTALLERS_PATH_PREFIX = @"SOFTWARE\Classes\Installer\Products\";
        private const string PRODUCT_INSTALLERS_PATH_SUFFIX = @"\SourceList\Net";
        private const string PRODUCT_INSTALLERS_PATH_SUFFIX_SOURCELIST = @"\SourceList\";
        /// <summary>
        /// The value that SearchForEncodedProductCodes looks for under each ...\SourceList\Net key,
        /// together with the product codes.
        /// </summary>
        private const string PRODUCT_PACKAGE_CACHE_VALUE = "1";
        private const string DISPLAY_NAME = "DisplayName";
        private const string PRODUCT_NAME = "ProductName";
        private const string IDSA_PACKAGE_NAME = "Intel Driver and Support Assistant Installer.msi";
        /// <summary>
        /// These names are matched exactly as written. The three product names are always searched
        /// together, against DisplayName in the Uninstall and Dependencies keys and against
        /// ProductName in Installer\Products.
        /// </summary>
        private const string IDSA_DISPLAY_NAME = "Intel® Driver & Support Assistant";
        private const string IDSA_PRODUCT_NAME = "Intel Driver && Support Assistant";
        private const string OLD_DSA_PRODUCT_NAME = ". . .";
        /// <summary>
        /// Value names read from IDSA_SETTINGS_KEY by GetDsaDirectory and GetDownloadsDirectory.
        /// DeleteDsaRegistrySettings later removes that whole key, so these reads must happen
        /// first.
        /// </summary>
        private const string DSA_DIRECTORY_SETTING_NAME = "DsaDirectory";
        private const string DOWNLOADS_DIRECTORY_SETTING_NAME = "DownloadsDirectory";
        private const string IDSA_SETTINGS_KEY = @"SOFTWARE\Intel\Driver and Support Assistant\Settings";

        /// <summary>
        /// Every registry read, search and delete in this class goes through this one instance,
        /// which is created in the constructor.
        /// </summary>
        private readonly Intel.DSA.CommonCore.Controllers.Computer.UninstallerRegistryController _registryController;
        private readonly Guid DSA_UPGRADE_CODE_GUID = new Guid(DSA_UPGRADE_CODE);

        /// <summary>
        /// Files in the Data folder are deleted only when their name matches one of these patterns,
        /// ignoring case. For example, "data-en.zip" and "qa-data-en-us.zip" match the first
        /// pattern. "data-eng.zip" does not, because after two word characters only "-xx" or ".zip"
        /// may follow.
        /// </summary>
        private readonly List<string> DATA_DIRECTORY_FILE_PATTERNS = new List<string>()
        {
            @"^(dev-|preprod-|qa-)?data-(\w{2}(-\w{2})?)\.zip$",  // Country Files
            @"^Detailed-System-Report\.html$",                     // System Report
            @"^download-cache\.json$",                             // Download Cache
            @"^install-history\.json$",                            // Install History
            @"^rebar\.json$",                                      // Driver Lookup Cache
            @"^session\.xml$",                                     // Session
            @"^hidden-updates-config\.json$",                      // Hidden updates from service, in case user declined
            @"^muted-identifiers-config\.json$"                    // Muted updates from service, in case user declined
        };

        /// <summary>
        /// Patterns for files directly inside Logs\Local. The [0-9]* part allows numbered names:
        /// "Tray.log" and "Tray12.log" both match, while "Tray-old.log" does not.
        /// </summary>
        private readonly List<string> LOGS_LOCAL_DIRECTORY_FILE_PATTERNS = new List<string>()
        {
            @"^ServiceHelper[0-9]*\.log$",
            @"^Tray[0-9]*\.log$",
            @"^Intel__Driver___Support_Assistant.*\.log$"
        };

        /// <summary>
        /// Patterns for files in Logs\Local\Installs. They cover the product installer's logs and
        /// the logs of its runtime and redistributable prerequisites.
        /// </summary>
        private readonly List<string> INSTALLS_DIRECTORY_FILE_PATTERNS = new List<string>()
        {
            @"^Intel__Driver___Support_Assistant.*\.log$",
            @"^Microsoft_.NET_Core_Runtime.*\.log$",
            @"^dd_vcredist_amd64.*\.log$",
            @"^dd_vcredist_x86.*\.log$",
            @"^Microsoft .NET Framework.*\.html",
            @"^dd_NetFx.*\.txt$"
        };

        /// <summary>
        /// Patterns for Logs\Service. "Devices.xml.bak" matches through the optional (\.bak) group,
        /// and "Service3.log.2" matches through [0-9]* followed by (\.[0-9]+)?.
        /// </summary>
        private readonly List<string> LOGS_SERVICE_DIRECTORY_FILE_PATTERNS = new List<string>()
        {
            @"^detect-getproductsanddownloads.json(\.bak)?$",
            @"^Devices.xml(\.bak)?$",
            @"^drive_detect.xml(\.bak)?$",
            @"^DSA_manifests\.xml(.bak)?$",
            @"^firmware_mapping.xml(\.bak)?$",
            @"^firmware_tools.xml(\.bak)?$",
            @"^GetDownloads.xml(\.bak)?$",
            @"^LogFailure\.log",
            @"^[A-Za-z0-9]+\.inf$",
            @"^oem-support-list\.json$",
            @"^os-list\.json$",
            @"^Network[0-9]*\.log$",
            @"^Service[0-9]*\.log(\.[0-9]+)?$",
            @"^sysinfo\.json$",
            @"^UpdateService[0-9]*\.log$",
            @"^version.json(\.bak)?$",
            @"^version-beta.json(.bak)?$",
            @"^version-dev.json(.bak)?$"
        };             

        /// <summary>
        /// Holds no other state, so one instance can run Uninstall or be used for its individual
        /// steps.
        /// </summary>
        public UninstallController()
        {
            this._registryController = new UninstallerRegistryController();
        }

        /// <summary>
        /// Uninstalls DSA: runs the uninstall steps in order, each logged, a failing one not stopping the others,
        /// then records the result in the event log and as an HTTP telemetry request.
        /// </summary>
        public InstallerBootstrapperResult Uninstall(InstallationTelemetryDetails installationTelemetryDetails)
        {
            // This one logging helper is shared by the installation telemetry controller and the
            // settings reader created below.
            var logging = new LoggingHelper();
            var installationTelemetryController = new InstallationTelemetryController(logging);
            // Taken from the caller when given. If it is null, it is filled from the registry
            // telemetry settings in the read step.
            SourceEnvironment? sourceEnvironment = installationTelemetryDetails?.SourceEnvironment;
            // Stays null if the read step fails. TelemetryController then receives null as the
            // installed version.
            string installedDsaVersion = null;
            // Collects product codes from the bundle, MSI and dependency searches. Duplicates are
            // removed only after all three searches have run.
            var productCodes = new List<string>();
            var encodedProductCodes = new List<string>();
            var failureMessages = new List<string>();
            // Combined with &= across both uninstall steps, so a single failed bundle or MSI run
            // makes the overall result GenericError.
            bool uninstallersSucceeded = true;
            bool registryKeysRemain = false;
            // Holds only the first exception thrown by any step. Later exceptions reach the log
            // but not the result.
            Exception stepException = null;

            // Runs one named step and logs its name. Any exception is logged and kept if none is
            // kept yet, and later steps still run. The steps are therefore independent except
            // through the shared locals they fill.
            void RunStep(string stepName, Action step)
            {
                HelperMethods.LogMessage($"Uninstall step: {stepName}");
                try
                {
                    step();
                }
                catch (Exception e)
                {
                    HelperMethods.LogMessage($"{stepName} failed with exception: {e}");
                    stepException ??= e;
                }
            }

            // What the telemetry needs is read first, while the registry still holds it.
            RunStep(nameof(InitializeDsaEventLog), InitializeDsaEventLog);
            // Runs before anything is removed, because the installed version, installation ID and
            // source environment come from registry data that later steps delete. The user agent
            // combines this program's entry assembly version, the installation ID, the caller's
            // details and the installed version.
            RunStep("Read the telemetry details", () =>
            {
                installedDsaVersion = InstallationTelemetryController.GetInstalledDsaVersion();
                // The ??= reads the registry only when the caller supplied no source environment.
                sourceEnvironment ??= new TelemetrySettingsReadController(logging, new RegistryController()).GetSourceEnvironment();
                string installationId = installationTelemetryController.GetOrGenerateInstallationId();
                installationTelemetryController.SetUserAgent(InstallationTelemetryController.CreateUserAgent(TelemetryProgramName.DsaUninstaller,
                    Assembly.GetEntryAssembly()?.GetName().Version?.ToString(), installationId,
                    installationTelemetryDetails?.InvokedProgramName, installationTelemetryDetails?.RequestInitiator, installedDsaVersion));
            });

            RunStep(nameof(StopTray), () => StopTray());
            // Both services are stopped, like the tray, before the uninstallers and sc delete run
            // against them. StopService logs its own failures rather than throwing.
            RunStep(nameof(StopDsaService), StopDsaService);
            RunStep(nameof(StopDsaUpdateService), StopDsaUpdateService);

            // Product codes come from two places. One is subkeys whose BundleUpgradeCode matches,
            // and the other is the upgrade-code lookup formatted as braced "B" GUIDs. Both sets
            // end up in productCodes for the later key deletion.
            RunStep("Uninstall the bundles", () =>
            {
                productCodes.AddRange(GetDsaProductCodesViaUpgradeCodeSearch(out var bundleCachePaths, out var bundleVersions));
                var upgradeCodeProductCodes = GetProductCodesFromUpgradeCode();
                productCodes.AddRange(upgradeCodeProductCodes.Select(productCode => productCode.ToString("B")));
                var installerCachePaths = GetInstallerCachePaths(upgradeCodeProductCodes, out var installerVersions);
                // Adds the cache paths from the upgrade-code lookup that are not already listed,
                // ignoring case, and adds each one's version at the same time. This keeps the
                // paths and versions aligned by index for RunUninstallers. For example, paths [A]
                // and [1.0] merged with [a, B] and [1.0, 2.0] give [A, B] and [1.0, 2.0].
                for (int i = 0; i < installerCachePaths.Count; i++)
                {
                    if (!bundleCachePaths.Contains(installerCachePaths[i], StringComparer.OrdinalIgnoreCase))
                    {
                        bundleCachePaths.Add(installerCachePaths[i]);
                        bundleVersions.Add(installerVersions[i]);
                    }
                }
                uninstallersSucceeded &= RunUninstallers(bundleCachePaths, bundleVersions, out var bundleFailureMessages);
                failureMessages.AddRange(bundleFailureMessages);
            });

            RunStep("Uninstall the MSI products", () =>
            {
                // Union keeps the display-name codes first, in order, and appends orphaned codes
                // not already present. msiVersions is aligned only with the first part, so
                // appended codes report version "Unknown" in failure messages.
                var msiProductCodes = SearchForProductCodesByDisplayName(out var msiVersions)
                    .Union(SearchForOrphanedProductCodes(), StringComparer.OrdinalIgnoreCase).ToList();
                productCodes.AddRange(msiProductCodes);
                uninstallersSucceeded &= UninstallProductCodesViaMsiExec(msiProductCodes, msiVersions, out var msiFailureMessages);
                failureMessages.AddRange(msiFailureMessages);
            });

            // Runs after the uninstallers, so sc delete only acts on services that are still
            // registered. A failure for either service is swallowed inside UninstallServices.
            RunStep(nameof(UninstallServices), UninstallServices);

            // The versions output is discarded here. Dependency subkey names are added as they
            // are, even when they are not GUIDs.
            RunStep(nameof(SearchForOrphanedDependentProductCodes), () => productCodes.AddRange(SearchForOrphanedDependentProductCodes(out _)));
            // Runs outside RunStep, so it always happens. It comes before encoding, so each code
            // is encoded once and each installer key is listed once. Codes that differ only in
            // case collapse to the first one seen.
            productCodes = productCodes.Distinct(StringComparer.OrdinalIgnoreCase).ToList();
            // If this step throws, encodedProductCodes stays the empty list from the start.
            // Deletion and verification then proceed with the plain product codes only.
            RunStep(nameof(GetEncodedProductCodes), () => encodedProductCodes = GetEncodedProductCodes(productCodes));
            RunStep(nameof(DeleteInstallerRegistryKeys), () => DeleteInstallerRegistryKeys(productCodes, encodedProductCodes));
            RunStep(nameof(DeleteServiceRegistryKeys), DeleteServiceRegistryKeys);
            RunStep(nameof(DeleteTrayAutoStart), DeleteTrayAutoStart);

            // The folders come from the DSA settings, so they go before the settings do.
            RunStep(nameof(DeleteDsaProgramFilesDirs), DeleteDsaProgramFilesDirs);
            RunStep(nameof(CleanDsaDirectory), CleanDsaDirectory);
            RunStep(nameof(CleanDownloadsDirectory), CleanDownloadsDirectory);
            RunStep(nameof(DeleteDsaRegistryValues), DeleteDsaRegistryValues);
            RunStep(nameof(DeleteDsaRegistrySettings), DeleteDsaRegistrySettings);

            // Rebuilds the same key lists used for deletion, so it reports only what survived.
            // Each message becomes part of ResultDetail, joined with "; ".
            RunStep("Check the registry", () =>
            {
                if (InstallerRegistryKeysExist(productCodes, encodedProductCodes))
                {
                    registryKeysRemain = true;
                    failureMessages.Add("Installer registry keys remain");
                }
                if (ServiceKeysExist())
                {
                    registryKeysRemain = true;
                    failureMessages.Add("Service registry keys remain");
                }
            });

            // The exit code is chosen in order. Any exception kept from an earlier step gives
            // UncaughtException, even if the uninstallers succeeded. Otherwise the result is
            // Success only when every uninstaller succeeded and no keys remain, and GenericError
            // in all other cases. For example, one failed MSI run with no exception gives
            // GenericError, with ResultDetail such as "MSI exit code: ..., version: 2.0".
            var result = new InstallerBootstrapperResult
            {
                ExitCode = (int)(stepException != null ? TelemetryCommonExitCodes.UncaughtException
                    : uninstallersSucceeded && !registryKeysRemain ? TelemetryCommonExitCodes.Success : TelemetryCommonExitCodes.GenericError),
                Exception = stepException,
                ResultDetail = string.Join("; ", failureMessages)
            };
            // Derived from the finished exit code, so any non-success code is reported as an Error
            // action.
            result.TelemetryAction = result.ExitCode == (int)TelemetryCommonExitCodes.Success ? TelemetryAction.Success : TelemetryAction.Error;
            HelperMethods.LogMessage($"Uninstall result: {result.ResultDetail}");

            // The two telemetry steps run after the result is built. An exception in them updates
            // stepException but does not change the returned result's ExitCode or Exception.
            RunStep(nameof(TelemetryController.RecordAppUninstall), () => new TelemetryController(new DcaTelemetry(), installedDsaVersion)
                .RecordAppUninstall(result.ResultDetail, TelemetryInstallerType.Uninstaller));
            // Wait blocks until the asynchronous record finishes. A failure surfaces as an
            // AggregateException, which RunStep logs.
            RunStep(nameof(InstallationTelemetryController.RecordEvent), () => installationTelemetryController
                .RecordEvent(TelemetryResource.Uninstaller, result.TelemetryAction, sourceEnvironment, result: result.ResultDetail).Wait());
            return result;
        }

        /// <summary>
        /// Registers the "DSAService" event source if it is missing. Passing null as the log name
        /// places it in the Application log. Any exception, for example from checking sources
        /// without enough rights, is ignored, so this never stops the uninstall.
        /// </summary>
        public void InitializeDsaEventLog()
        {
            try
            {
                if (!EventLog.SourceExists("DSAService"))
                {
                    EventLog.CreateEventSource("DSAService", null);
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Builds the encoded product codes from three sources: the Net source list search, the
        /// package name search, and MsiController.EncodeGuid applied directly to each product code.
        /// The result is their union, ignoring case. Both searches run before the loop.
        /// </summary>
        public List<string> GetEncodedProductCodes(List<string> productCodes)
        {
            HelperMethods.LogMessage("Getting encoded Product ids");

            List<string> encodedProductCodesByProductCode = SearchForEncodedProductCodes(productCodes);
            List<string> encodedProductCodesByPackageName = SearchForEncodedProductCodesByPackageName();
            List<string> encodedProductCodes = new List<string>();
            // Codes that the Guid constructor cannot parse are skipped without logging, for
            // example dependency subkey names that are not GUIDs.
            foreach (string productCode in productCodes)
            {
                try
                {
                    Guid guid = new Guid(productCode);
                    encodedProductCodes.Add(MsiController.EncodeGuid(guid));
                }
                catch
                {

                }
            }

            // Union also removes duplicates within each source, so the returned list holds each
            // encoded code once, ignoring case.
            encodedProductCodes = encodedProductCodes.Union(encodedProductCodesByProductCode, StringComparer.OrdinalIgnoreCase).Union(encodedProductCodesByPackageName, StringComparer.OrdinalIgnoreCase).ToList();
            return encodedProductCodes;
        }

        /// <summary>
        /// Delegates to MsiController with the shared registry controller. The GUIDs it returns are
        /// formatted as braced strings by the caller.
        /// </summary>
        public List<Guid> GetProductCodesFromUpgradeCode()
        {
            MsiController msiController = new MsiController();
            return msiController.GetProductCodesFromUpgradeCode(DSA_UPGRADE_CODE_GUID, this._registryController);
        }

        /// <summary>
        /// For each product GUID, this reads BundleCachePath and BundleVersion from that GUID's
        /// Uninstall subkey. It adds them as a pair, so dsaVersions[i] belongs to the returned
        /// installerCachePaths[i]. It does not catch exceptions, so a registry failure ends the
        /// caller's bundle step.
        /// </summary>
        public List<string> GetInstallerCachePaths(List<Guid> dsaProductCodes, out List<string> dsaVersions)
        {
            List<string> installerCachePaths = new List<string>();
            dsaVersions = new List<string>();
            string registryProductPath = Environment.Is64BitOperatingSystem ? UNINSTALL_PATH_32_BIT_PROGRAMS : UNINSTALL_PATH;
            foreach (Guid productGuid in dsaProductCodes)
            {
                HelperMethods.LogMessage($"Found Bundle GUID {productGuid} in RegistryPath {registryProductPath}, ValueName: BundleUpgradeCode, ValueData: {DSA_UPGRADE_CODE}");
                // The :B format yields a braced subkey name, giving a path such as
                // ...\Uninstall\{guid}.
                var bundleCachePath = _registryController.GetValue(Microsoft.Win32.RegistryHive.LocalMachine, $"{registryProductPath}{productGuid:B}", "BundleCachePath");
                var bundleVersion = _registryController.GetValue(Microsoft.Win32.RegistryHive.LocalMachine, $"{registryProductPath}{productGuid:B}", "BundleVersion");
                // Entries whose cache path reads as an empty string are skipped along with their
                // version, which keeps the two lists paired.
                if (bundleCachePath != "")
                {
                    installerCachePaths.Add(bundleCachePath);
                    dsaVersions.Add(bundleVersion);
                    HelperMethods.LogMessage("Found installer cache path: " + bundleCachePath);
                }
            }
            return installerCachePaths;
        }

        /// <summary>
        /// Returns every Uninstall subkey whose BundleUpgradeCode matches, including those without
        /// a cache path. Only entries that have a cache path go into the two output lists. An
        /// exception is logged, and whatever was gathered before it is still returned.
        /// </summary>
        public List<string> GetDsaProductCodesViaUpgradeCodeSearch(out List<string> bundleCachePaths, out List<string> dsaVersions)
        {
            List<string> productCodes = new List<string>();
            bundleCachePaths = new List<string>();
            dsaVersions = new List<string>();

            try
            {
                string registryProductPath = Environment.Is64BitOperatingSystem ? UNINSTALL_PATH_32_BIT_PROGRAMS : UNINSTALL_PATH;

                HelperMethods.LogMessage("Searching " + registryProductPath + " for keys with DSA BundleUpradeCode");

                // The search compares the BundleUpgradeCode value with the braced DSA_UPGRADE_CODE
                // string. The subkey names it returns are the bundle product codes.
                productCodes = _registryController.GetSubkeyInSearchPathWithMatchingValue(Microsoft.Win32.RegistryHive.LocalMachine, registryProductPath, "BundleUpgradeCode", DSA_UPGRADE_CODE);
                if (productCodes.Any())
                {
                    foreach (String productCode in productCodes)
                    {
                        HelperMethods.LogMessage($"Found DSA product code {productCode} in RegistryPath {registryProductPath}, ValueName: BundleUpgradeCode, ValueData: {DSA_UPGRADE_CODE}");
                        var bundleCachePath = _registryController.GetValue(Microsoft.Win32.RegistryHive.LocalMachine, registryProductPath + productCode, "BundleCachePath");
                        var bundleVersion = _registryController.GetValue(Microsoft.Win32.RegistryHive.LocalMachine, registryProductPath + productCode, "BundleVersion");
                        if (bundleCachePath != "")
                        {
                            bundleCachePaths.Add(bundleCachePath);
                            dsaVersions.Add(bundleVersion);
                            HelperMethods.LogMessage("Found installer cache path: " + bundleCachePath);
                        }

                    }
                    if (!bundleCachePaths.Any())
                    {
                        HelperMethods.LogMessage("Did not find any installer cache paths");
                    }
                }
                else
                {
                    HelperMethods.LogMessage("Did not find any DSA product codes");
                }
            }
            catch (Exception e)
            {
                HelperMethods.LogMessage($"GetDsaProductCodesViaUpgradeCodeSearch failed with exception: {e}");
            }
            return productCodes;
        }

        /// <summary>
        /// Runs three DisplayName searches under the Uninstall key and unions their results,
        /// ignoring case. It then reads one DisplayVersion per final code, so dsaVersions[i]
        /// matches productCodes[i]. That index order is what the MSI step relies on. Registry
        /// exceptions are not caught here.
        /// </summary>
        public List<string> SearchForProductCodesByDisplayName(out List<string> dsaVersions)
        {
            dsaVersions = new List<string>();
            string registryProductPath = Environment.Is64BitOperatingSystem ? UNINSTALL_PATH_32_BIT_PROGRAMS : UNINSTALL_PATH;


            // Unlike SearchForOrphanedProductCodes, this search tests IDSA_PRODUCT_NAME against
            // the DisplayName value.
            var productCodesByProductName = _registryController.GetSubkeyInSearchPathWithMatchingValue(Microsoft.Win32.RegistryHive.LocalMachine, registryProductPath, DISPLAY_NAME, IDSA_PRODUCT_NAME);
            foreach (string productCodeByProductName in productCodesByProductName)
            {
                HelperMethods.LogMessage($"Found IDSA product code {productCodeByProductName} in RegistryPath {registryProductPath}, ValueName: {DISPLAY_NAME}, ValueData: {IDSA_PRODUCT_NAME}");
            }
            var productCodesByDisplayNameOld = _registryController.GetSubkeyInSearchPathWithMatchingValue(Microsoft.Win32.RegistryHive.LocalMachine, registryProductPath, DISPLAY_NAME, OLD_DSA_PRODUCT_NAME);
            foreach (string productCodeByProductName in productCodesByDisplayNameOld)
            {
                HelperMethods.LogMessage($"Found IDSA product code {productCodeByProductName} in RegistryPath {registryProductPath}, ValueName: {DISPLAY_NAME}, ValueData: {OLD_DSA_PRODUCT_NAME}");
            }
            var productCodes = productCodesByProductName.Union(productCodesByDisplayNameOld, StringComparer.OrdinalIgnoreCase).ToList();
            var productCodesByDisplayName = _registryController.GetSubkeyInSearchPathWithMatchingValue(Microsoft.Win32.RegistryHive.LocalMachine, registryProductPath, DISPLAY_NAME, IDSA_DISPLAY_NAME);
            foreach (string productCodeByDisplayName in productCodesByDisplayName)
            {
                HelperMethods.LogMessage($"Found IDSA product code {productCodeByDisplayName} in RegistryPath {registryProductPath}, ValueName: {DISPLAY_NAME}, ValueData: {IDSA_DISPLAY_NAME}");
            }

            productCodes = productCodes.Union(productCodesByDisplayName, StringComparer.OrdinalIgnoreCase).ToList();

            if (productCodes.Count == 0)
            {
                HelperMethods.LogMessage("Did not find any product codes by DisplayName in " + registryProductPath);
            }
            else
            {
                foreach (var pc in productCodes)
                {
                    dsaVersions.Add(_registryController.GetValue(Microsoft.Win32.RegistryHive.LocalMachine, $"{registryProductPath}{pc:B}", "DisplayVersion"));
                }
            }

            return productCodes;
        }

        /// <summary>
        /// Looks for encoded codes through the SourceList\Net keys, using the value "1" and the
        /// given product codes. Any failure is logged and yields an empty list rather than an
        /// exception.
        /// </summary>
        public List<string> SearchForEncodedProductCodes(List<string> productCodes)
        {
            // Encoded product codes are the product codes used in the registry paths
            List<string> parentValResults = new List<string>();
            try
            {
                parentValResults = _registryController.SearchPathForParentValues(Microsoft.Win32.RegistryHive.LocalMachine,
                    PRODUCT_INSTALLERS_PATH_PREFIX, PRODUCT_INSTALLERS_PATH_SUFFIX, PRODUCT_PACKAGE_CACHE_VALUE, productCodes);
                foreach (String result in parentValResults)
                {
                    HelperMethods.LogMessage("Found encoded product code: " + result + " via product code");
                }
            }
            catch (Exception e)
            {
                HelperMethods.LogMessage($"SearchForEncodedProductCodes failed: {e}");
            }

            if (!parentValResults.Any())
            {
                HelperMethods.LogMessage("Did not find any encoded product codes via product codes");
            }
            return parentValResults;
        }

        /// <summary>
        /// Finds encoded codes whose SourceList key has a PackageName equal to the MSI file name,
        /// so entries can be found even without a known product code. Failures yield an empty list.
        /// </summary>
        public List<string> SearchForEncodedProductCodesByPackageName()
        {
            // Encoded product codes are the product codes used in the registry paths
            List<string> parentValResults = new List<string>();
            try
            {
                parentValResults = _registryController.SearchPathForParentValues(Microsoft.Win32.RegistryHive.LocalMachine,
                    PRODUCT_INSTALLERS_PATH_PREFIX, PRODUCT_INSTALLERS_PATH_SUFFIX_SOURCELIST, "PackageName", new List<string> { IDSA_PACKAGE_NAME });
                foreach (String result in parentValResults)
                {
                    HelperMethods.LogMessage("Found encoded product code: " + result + " via package name");
                }
            }
            catch (Exception e)
            {
                HelperMethods.LogMessage($"SearchForEncodedProductCodesByPackageName failed: {e}");
            }

            if (!parentValResults.Any())
            {
                HelperMethods.LogMessage("Did not find any encoded product codes via package name");
            }
            return parentValResults;
        }

        /// <summary>
        /// Searches Installer\Products subkeys, which are named by encoded product code, for a
        /// ProductName equal to any of the three names. It decodes each match back to a braced GUID
        /// so that it fits msiexec /X and the key lists. A failed search only skips that name. A
        /// code matched by two names appears twice, and the caller's Union removes the duplicate.
        /// </summary>
        public List<string> SearchForOrphanedProductCodes()
        {
            List<string> productCodes = new List<string>();
            List<string> productNames = new List<string> { IDSA_PRODUCT_NAME, OLD_DSA_PRODUCT_NAME, IDSA_DISPLAY_NAME };
            foreach (string productName in productNames)
            {
                List<string> encodedProductCodes = new List<string>();
                try
                {
                    encodedProductCodes = _registryController.GetSubkeyInSearchPathWithMatchingValue(Microsoft.Win32.RegistryHive.LocalMachine,
                        PRODUCT_INSTALLERS_PATH_PREFIX, PRODUCT_NAME, productName);
                }
                catch (Exception e)
                {
                    HelperMethods.LogMessage($"GetSubkeyInSearchPathWithMatchingValue product name search ({productName}) failed with exception: {e}");
                }

                foreach (string encodedProductCode in encodedProductCodes)
                {
                    Guid productCode;
                    try
                    {
                        // Subkey names that DecodeGuid rejects are skipped without logging.
                        productCode = MsiController.DecodeGuid(encodedProductCode);
                    }
                    catch
                    {
                        continue;
                    }

                    productCodes.Add(productCode.ToString("B"));
                    HelperMethods.LogMessage($"Found orphaned product code {productCode:B} in RegistryPath {PRODUCT_INSTALLERS_PATH_PREFIX}, ValueName: {PRODUCT_NAME}, ValueData: {productName}");
                }
            }

            if (!productCodes.Any())
            {
                HelperMethods.LogMessage($"Did not find any product codes in SOFTWARE\\Classes\\Installer\\Products\\ by ProductName");
            }
            return productCodes;
        }

        /// <summary>
        /// Search for orphaned dependant product codes.
        /// </summary>
        public List<string> SearchForOrphanedDependentProductCodes(out List<string> dsaVersions)
        {
            // Dependency subkey names are returned unparsed. For each name, one "Version" value is
            // read from Dependencies\<name>, so the versions stay aligned with the codes.
            dsaVersions = new List<string>();
            List<string> productCodes = new List<string>();
            List<string> productNames = new List<string> { IDSA_PRODUCT_NAME, OLD_DSA_PRODUCT_NAME, IDSA_DISPLAY_NAME };
            foreach (string productName in productNames)
            {
                List<string> dependentProductCodes = new List<string>();
                try
                {
                    dependentProductCodes = _registryController.GetSubkeyInSearchPathWithMatchingValue(Microsoft.Win32.RegistryHive.LocalMachine,
                        DEPENDENT_INSTALLERS_PATH_PREFIX, DISPLAY_NAME, productName);
                }
                catch (Exception e)
                {
                    HelperMethods.LogMessage($"GetSubkeyInSearchPathWithMatchingValue product name search ({productName}) failed with exception: {e}");
                }

                foreach (string dependentProductCode in dependentProductCodes)
                {
                    productCodes.Add(dependentProductCode);
                    HelperMethods.LogMessage($"Found orphaned dependent product code {dependentProductCode} in RegistryPath: {DEPENDENT_INSTALLERS_PATH_PREFIX}, ValueName: {DISPLAY_NAME}, ValueData: {productName}");
                }
            }

            if (!productCodes.Any())
            {
                HelperMethods.LogMessage($"Did not find any product codes in SOFTWARE\\Classes\\Installer\\Dependencies by DisplayName");
            }
            else
            {
                foreach (var pc in productCodes)
                {
                    dsaVersions.Add(_registryController.GetValue(Microsoft.Win32.RegistryHive.LocalMachine, $"{DEPENDENT_INSTALLERS_PATH_PREFIX}\\{pc:B}", "Version"));
                }
            }
            return productCodes;
        }

        /// <summary>
        /// Each service is deleted in its own try block, so a failure for DSAService does not
        /// prevent the attempt on DSAUpdateService. Return values and exceptions are both ignored.
        /// </summary>
        public void UninstallServices()
        {
            try
            {
                UninstallService("DSAService");
            }
            catch
            {

            }
            try
            {
                UninstallService("DSAUpdateService");
            }
            catch
            {

            }
        }

        /// <summary>
        /// Runs "sc.exe delete" for the service. It returns true when the service was removed and
        /// false for exit code 1060, where the service does not exist. Any other exit code throws,
        /// and every exception is logged and rethrown.
        /// </summary>
        public bool UninstallService(string serviceName)
        {
            try
            {
                using (Process p = new Process())
                {
                    p.StartInfo.FileName = "sc.exe";
                    // ArgumentList passes each entry as a separate argument, so the service name
                    // needs no manual quoting.
                    p.StartInfo.ArgumentList.Add("delete");
                    p.StartInfo.ArgumentList.Add(serviceName);
                    p.StartInfo.RedirectStandardOutput = true;
                    p.StartInfo.RedirectStandardError = true;
                    p.StartInfo.UseShellExecute = false;
                    p.StartInfo.CreateNoWindow = true;
                    p.Start();

                    // ReadToEnd returns only when sc.exe closes the stream, so both outputs are
                    // drained before the wait.
                    String output = p.StandardOutput.ReadToEnd();
                    String error = p.StandardError.ReadToEnd();
                    // 300000 ms is five minutes. If sc.exe is still running after that, reading
                    // ExitCode below throws InvalidOperationException, which the catch logs and
                    // rethrows.
                    p.WaitForExit(300000);

                    const int SUCCESS = 0;
                    const int SERVICE_NOT_EXIST = 1060;
                    switch (p.ExitCode)
                    {
                        case SUCCESS:
                            HelperMethods.LogMessage($"{serviceName} uninstalled");
                            return true;
                        case SERVICE_NOT_EXIST:
                            // Don't throw exception. Service just didn't exist
                            HelperMethods.LogMessage($"{serviceName} not installed on this computer");
                            return false;
                        default:
                            HelperMethods.LogMessage($"UninstallService failed to uninstall {serviceName} with exit code: {p.ExitCode}");
                            throw new Exception($"Non-success exit code: {p.ExitCode}");
                    }
                }
            }
            catch (Exception e)
            {
                HelperMethods.LogMessage($"UninstallService failed to uninstall {serviceName} with exception: {e}");
                throw;
            }
        }

        /// <summary>
        /// A thin wrapper with the Action shape, so Uninstall can pass it straight to RunStep.
        /// </summary>
        public void StopDsaService()
        {
            StopService("DSAService");
        }

        public void StopDsaUpdateService()
        {
            StopService("DSAUpdateService");
        }

        /// <summary>
        /// This method attempts to stop the given service. If the service doesn't exist or does not stop in time,
        /// this is logged and no exception is thrown.
        /// </summary>
        private static void StopService(string serviceName)
        {
            try
            {
                // Each wait is limited to 120 seconds. The pending cases wait twice, once for a
                // stable state and once for Stopped, so they can take up to 240 seconds in total.
                TimeSpan timeout = TimeSpan.FromSeconds(120);
                using (ServiceController sc = new ServiceController(serviceName))
                {
                    // Stop is called only from Running or Paused. Pending states first wait to
                    // reach one of those, and StopPending just waits for Stopped. Stopped and any
                    // unlisted status need no work.
                    switch (sc.Status)
                    {
                        case ServiceControllerStatus.Stopped:
                            // Intentionally left blank. No work to do.
                            break;
                        case ServiceControllerStatus.Running:
                        case ServiceControllerStatus.Paused:
                            sc.Stop();
                            sc.WaitForStatus(ServiceControllerStatus.Stopped, timeout);
                            break;
                        case ServiceControllerStatus.StartPending:
                        case ServiceControllerStatus.ContinuePending:
                            sc.WaitForStatus(ServiceControllerStatus.Running, timeout);
                            sc.Stop();
                            sc.WaitForStatus(ServiceControllerStatus.Stopped, timeout);
                            break;
                        case ServiceControllerStatus.PausePending:
                            sc.WaitForStatus(ServiceControllerStatus.Paused, timeout);
                            sc.Stop();
                            sc.WaitForStatus(ServiceControllerStatus.Stopped, timeout);
                            break;
                        case ServiceControllerStatus.StopPending:
                            sc.WaitForStatus(ServiceControllerStatus.Stopped, timeout);
                            break;
                    }
                }
            }
            catch (System.ServiceProcess.TimeoutException)
            {
                HelperMethods.LogMessage($"{serviceName} took too long to stop. Timeout exceeded.");
            }
            catch (ArgumentException)
            {
                HelperMethods.LogMessage($"{serviceName} does not exist.");
            }
            catch (InvalidOperationException)
            {
                HelperMethods.LogMessage($"{serviceName} does not exist.");
            }
            catch (Exception e)
            {
                HelperMethods.LogMessage($"StopService failed with exception: {e}");
            }
        }

        /// <summary>
        /// Kills every running DSATray process. It returns false when any kill throws, any process
        /// has not exited by the check, or listing the processes fails. Uninstall ignores the
        /// return value.
        /// </summary>
        public bool StopTray()
        {
            var output = true;
            try
            {
                Process[] processes = Process.GetProcessesByName("DSATray");

                // Item.Kill does not stop processes with HasExit = False if the check is in the same loop.
                // This separates the kill and check into two different loops to get the actual value of processes
                foreach (var item in processes)
                {

                    try
                    {
                        item.Kill();
                    }
                    catch
                    {
                        // Intentionally left blank. Result indicates that there were errors.
                        output = false;
                    }
                }

                foreach (var item in processes)
                {
                    try
                    {
                        if (item.HasExited == false)
                        {
                            HelperMethods.LogMessage("StopTray failed to kill process " + item.ProcessName);
                            output = false;
                        }
                    }
                    catch
                    {
                        // Intentionally left blank. Result indicates that there were errors.
                        output = false;
                    }

                }
            }
            catch (Exception e)
            {
                HelperMethods.LogMessage($"StopTray failed with exception: {e}");
                output = false;
            }
            return output;
        }

        /// <summary>
        /// Uses an empty version list, so every failure reports "Unknown", and the failure messages
        /// are discarded.
        /// </summary>
        public bool RunUninstallers(List<string> bundleCachePaths)
        {
            return RunUninstallers(bundleCachePaths, new List<string>(), out var _);
        }

        /// <summary>
        /// Runs each cached bundle executable in order, matching versions by position. A failure is
        /// recorded and the loop moves on to the next path. The return value is true only when
        /// every run exits with a success code within the time limit.
        /// </summary>
        public bool RunUninstallers(List<string> bundleCachePaths, List<string> dsaVersions, out List<string> failureMessages)
        {
            bool wasSuccessful = true;
            failureMessages = new List<string>();
            int versionIndex = 0;
            foreach (string bundleCachePath in bundleCachePaths)
            {
                try
                {
                    string dsaVersion = "Unknown";
                    // For example, paths [P0, P1, P2] with versions ["3.1", ""] report "3.1" for
                    // P0 and "Unknown" for P1 and P2.
                    if (dsaVersions.Count > versionIndex && !string.IsNullOrEmpty(dsaVersions[versionIndex]))
                    {
                        dsaVersion = dsaVersions[versionIndex];
                    }

                    using (Process p = new Process()
                    {
                        StartInfo =
                    {
                        FileName = bundleCachePath,
                        Arguments = "/uninstall /quiet /log \"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Path.GetFileNameWithoutExtension(bundleCachePath) + ".log") + "\""
                    }
                    })
                    {
                        p.Start();
                        // Waits five minutes per bundle. A timeout is recorded as a failure and
                        // the loop continues.
                        var res = p.WaitForExit(300000);
                        if (!res)
                        {
                            HelperMethods.LogMessage("Uninstall of " + bundleCachePath + " timed out");
                            wasSuccessful = false;
                            failureMessages.Add($"Time out, version: {dsaVersion}");
                        }
                        else
                        {
                            HelperMethods.LogMessage($"Uninstall of {bundleCachePath} exited with exit code: {p.ExitCode}");
                            // Which exit codes count as success is decided by
                            // InstallationHelpers.IsInstallerSuccessExitCode.
                            if (!InstallationHelpers.IsInstallerSuccessExitCode(p.ExitCode))
                            {
                                wasSuccessful = false;
                                failureMessages.Add($"Exit code: {p.ExitCode}, version: {dsaVersion}");
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    HelperMethods.LogMessage($"Uninstall of {bundleCachePath} failed with exception: {e}");
                    wasSuccessful = false;
                }

                // Incremented after the try/catch, so versions stay aligned with paths even when a
                // path throws.
                versionIndex++;
            }
            return wasSuccessful;
        }

        /// <summary>
        /// Same as the bundle overload: versions are all "Unknown" and failure messages are
        /// dropped.
        /// </summary>
        public bool UninstallProductCodesViaMsiExec(List<string> productGuids)
        {
            return UninstallProductCodesViaMsiExec(productGuids, new List<string>(), out var _);
        }

        /// <summary>
        /// Runs "msiexec /X" quietly for each product code, one at a time. It matches versions by
        /// position and records timeouts and non-success exit codes as failure messages. The result
        /// is true only if every run succeeded.
        /// </summary>
        public bool UninstallProductCodesViaMsiExec(List<string> productGuids, List<string> dsaVersions, out List<string> failureMessages)
        {
            bool wasSuccessful = true;
            failureMessages = new List<string>();
            int versionIndex = 0;
            foreach (string productGuid in productGuids)
            {
                HelperMethods.LogMessage("Uninstalling .msi component " + productGuid);
                try
                {
                    string dsaVersion = "Unknown";
                    if (dsaVersions.Count > versionIndex && !string.IsNullOrEmpty(dsaVersions[versionIndex]))
                    {
                        dsaVersion = dsaVersions[versionIndex];
                    }

                    using (Process p = new Process()
                    {
                        StartInfo =
                    {
                        FileName = "MsiExec.exe",
                        ArgumentList = { "/X", productGuid, "/quiet", "/l*vx", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, productGuid + ".log") }
                    }
                    })
                    {
                        p.Start();
                        // Each msiexec run is given five minutes. A timeout is recorded and the
                        // next product code is tried.
                        var res = p.WaitForExit(300000);
                        if (!res)
                        {
                            HelperMethods.LogMessage("Uninstall of " + productGuid + " timed out");
                            wasSuccessful = false;
                            failureMessages.Add($"MSI time out, version: {dsaVersion}");
                        }
                        else
                        {
                            HelperMethods.LogMessage($"Uninstall of product GUID {productGuid} exited with exit code: {p.ExitCode}");
                            if (!InstallationHelpers.IsInstallerSuccessExitCode(p.ExitCode))
                            {
                                wasSuccessful = false;
                                failureMessages.Add($"MSI exit code: {p.ExitCode}, version: {dsaVersion}");
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    HelperMethods.LogMessage($"Uninstall of product GUID {productGuid} failed with exception: {e}");
                    wasSuccessful = false;
                }
                versionIndex++;
            }
            return wasSuccessful;
        }

        /// <summary>
        /// Gets list of tuples with [0] containing the sub-path of an installer component registry key, and [1] containing the component name
        /// </summary>
        private List<Tuple<string, string>> GetInstallerKeys(List<string> productCodes, List<string> encodedProductCodes)
        {
            // The same list drives both deletion and the later existence check. For one product
            // code {P} and one encoded code E on a 64-bit OS, it holds Dependencies\{P},
            // Products\E, two UpgradeCodes keys, UserData Products\E, Uninstall\{P} and
            // WOW6432Node Uninstall\{P}. That is seven keys, plus any component keys found.
            var registryKeys = new List<Tuple<string, string>>();
            foreach (string pc in productCodes)
            {
                registryKeys.Add(Tuple.Create(DEPENDENT_INSTALLERS_PATH_PREFIX, pc));
            }
            foreach (string epc in encodedProductCodes)
            {
                registryKeys.Add(Tuple.Create(@"SOFTWARE\Classes\Installer\Products", epc));
            }

            // Always add this installer dependency
            var encodedDsaUpgradeCode = MsiController.EncodeGuid(DSA_UPGRADE_CODE_GUID);
            registryKeys.Add(Tuple.Create(@"SOFTWARE\Classes\Installer\UpgradeCodes", encodedDsaUpgradeCode));
            registryKeys.Add(Tuple.Create(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\UpgradeCodes", encodedDsaUpgradeCode));
            foreach (string epc in encodedProductCodes)
            {
                // S-1-5-18 is the LocalSystem SID. Windows Installer records per-machine
                // installations under it.
                registryKeys.Add(Tuple.Create(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\UserData\S-1-5-18\Products", epc));
            }
            
            // Add component GUID search term to remove component registry keys.
            // Search term matches any path containing "Intel\Driver and Support Assistant\"
            // so it will find 32-bit and 64-bit paths
            List<string> componentGuidResults = new List<string>();
            try
            {
                componentGuidResults = _registryController.GetSubkeyInSearchPathViaPatternMatching(
                    Microsoft.Win32.RegistryHive.LocalMachine, @"SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\UserData\S-1-5-18\Components", @".*Intel\\Driver and Support Assistant\\.*");
            }
            catch
            {
                // Intentionally left blank -- nothing to do since we don't want to break uninstall logic
            }
            // If the component search fails, the list stays empty and no component keys are added.
            foreach (var componentGuid in componentGuidResults)
            {
                registryKeys.Add(Tuple.Create(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\UserData\S-1-5-18\Components", componentGuid));
            }

            foreach (var productCode in productCodes)
            {
                registryKeys.Add(Tuple.Create(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall", productCode));
            }

            // The native Uninstall path is added on every OS. On a 64-bit OS the WOW6432Node view
            // is added as well.
            if (Environment.Is64BitOperatingSystem)
            {
                foreach (var productCode in productCodes)
                {
                    registryKeys.Add(Tuple.Create(@"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall", productCode));
                }
            }

            return registryKeys;
        }

        /// <summary>
        /// Every listed key is attempted, and a failure on one key is logged without stopping the
        /// others.
        /// </summary>
        public void DeleteInstallerRegistryKeys(List<string> productCodes, List<string> encodedProductCodes)
        {
            var registryKeys = GetInstallerKeys(productCodes, encodedProductCodes);
            DeleteKeys(Microsoft.Win32.RegistryHive.LocalMachine, registryKeys);
        }

        /// <summary>
        /// The two service keys are used both by DeleteServiceRegistryKeys and by ServiceKeysExist.
        /// </summary>
        private static List<Tuple<string, string>> GetServiceKeys()
        {
            List<Tuple<string, string>> registryKeys = new List<Tuple<string, string>>
            {
                Tuple.Create(@"SYSTEM\CurrentControlSet\Services", "DSAService"),
                Tuple.Create(@"SYSTEM\CurrentControlSet\Services", "DSAUpdateService")
            };
            return registryKeys;
        }

        /// <summary>
        /// Runs after UninstallServices and removes whatever service keys remain.
        /// </summary>
        public void DeleteServiceRegistryKeys()
        {
            var registryKeys = GetServiceKeys();
            DeleteKeys(Microsoft.Win32.RegistryHive.LocalMachine, registryKeys);
        }

        /// <summary>
        /// Deletes every value directly under the DSA key except InstallationId, compared ignoring
        /// case, and leaves subkeys alone. Each deletion is caught separately. A failure in
        /// GetAllValues reaches RunStep.
        /// </summary>
        public void DeleteDsaRegistryValues()
        {
            const string SOFTWARE_INTEL_DSA = @"SOFTWARE\Intel\Driver and Support Assistant";
            var dsaValues = _registryController.GetAllValues(Microsoft.Win32.RegistryHive.LocalMachine, SOFTWARE_INTEL_DSA);
            foreach (var value in dsaValues)
            {
                if (string.Compare(value, "InstallationId", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    continue;
                }
                try
                {
                    _registryController.DeleteValue(Microsoft.Win32.RegistryHive.LocalMachine, SOFTWARE_INTEL_DSA, value);
                }
                catch (Exception e)
                {
                    HelperMethods.LogMessage($"Failed to delete {Microsoft.Win32.RegistryHive.LocalMachine}\\{SOFTWARE_INTEL_DSA} {value}: {e}");
                }
            }
        }

        /// <summary>
        /// Removes the DSATray value from the machine-wide Run key. Success is logged only when
        /// DeleteValue reports true.
        /// </summary>
        public void DeleteTrayAutoStart()
        {
            const string SOFTWARE_MICROSOFT_WINDOWS_CURRENTVERSION_RUN = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";
            try
            {
                if (_registryController.DeleteValue(Microsoft.Win32.RegistryHive.LocalMachine, SOFTWARE_MICROSOFT_WINDOWS_CURRENTVERSION_RUN, "DSATray"))
                {
                    HelperMethods.LogMessage($@"Deleted registry value {Microsoft.Win32.RegistryHive.LocalMachine}\{SOFTWARE_MICROSOFT_WINDOWS_CURRENTVERSION_RUN}\DSATray");
                }
            }
            catch (Exception e)
            {
                HelperMethods.LogMessage($@"Failed to delete {Microsoft.Win32.RegistryHive.LocalMachine}\{SOFTWARE_MICROSOFT_WINDOWS_CURRENTVERSION_RUN}\DSATray: {e}");
            }
        }

        /// <summary>
        /// Has no catch, so an exception reaches RunStep and makes the exit code UncaughtException.
        /// It must run after CleanDsaDirectory and CleanDownloadsDirectory, which read their paths
        /// from this key.
        /// </summary>
        public void DeleteDsaRegistrySettings()
        {
            const string SOFTWARE_INTEL_DSA = @"SOFTWARE\Intel\Driver and Support Assistant";
            _registryController.DeleteSubKey(Microsoft.Win32.RegistryHive.LocalMachine, SOFTWARE_INTEL_DSA, "Settings");
            
        }

        /// <summary>
        /// Stops at the first key that exists. Path.Combine joins parent and name with a backslash.
        /// Rebuilding the list repeats the component search, so component keys that survived
        /// deletion are found again.
        /// </summary>
        public bool InstallerRegistryKeysExist(List<string> productCodes, List<string> encodedProductCodes)
        {
            var registryKeys = GetInstallerKeys(productCodes, encodedProductCodes);
            foreach (var registryKey in registryKeys)
            {
                if (_registryController.DoesKeyExist(Microsoft.Win32.RegistryHive.LocalMachine, Path.Combine(registryKey.Item1, registryKey.Item2)))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns true if either service key still exists after DeleteServiceRegistryKeys.
        /// </summary>
        public bool ServiceKeysExist()
        {
            List<Tuple<string, string>> registryKeys = GetServiceKeys();
            foreach (var registryKey in registryKeys)
            {
                if (_registryController.DoesKeyExist(Microsoft.Win32.RegistryHive.LocalMachine, Path.Combine(registryKey.Item1, registryKey.Item2)))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The parent path and subkey name are passed separately to DeleteSubKey. Each key is
        /// caught on its own, and a false return is logged as not deleted.
        /// </summary>
        private void DeleteKeys(Microsoft.Win32.RegistryHive hive, List<Tuple<string, string>> hklmRegistryKeys)
        {
            foreach (var tuple in hklmRegistryKeys)
            {
                try
                {
                    HelperMethods.LogMessage($"Attempting to delete registry subkey {hive}\\{tuple.Item1}\\{tuple.Item2}");
                    if (_registryController.DeleteSubKey(hive, tuple.Item1, tuple.Item2))
                    {
                        HelperMethods.LogMessage($"Deleted registry subkey {hive}\\{tuple.Item1}\\{tuple.Item2}");
                    }
                    else
                    {
                        HelperMethods.LogMessage($"Did NOT delete registry subkey {hive}\\{tuple.Item1}\\{tuple.Item2}");
                    }
                }
                catch (Exception e)
                {
                    HelperMethods.LogMessage($"Failed to delete {hive}\\{tuple.Item1}\\{tuple.Item2}: {e}");
                }
            }
        }

        /// <summary>
        /// On a 64-bit OS this returns the 32-bit Program Files folder. Both DSA program
        /// directories are built on top of it.
        /// </summary>
        private static string GetProgramFilesDir()
        {
            if (Environment.Is64BitOperatingSystem)
            {
                return Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
            }
            else
            {
                return Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
            }
        }

        /// <summary>
        /// With default folders on a 64-bit OS, this gives "C:\Program Files (x86)\Intel\Driver and
        /// Support Assistant".
        /// </summary>
        public string GetCurrentDsaProgramFilesDir()
        {
            return Path.Combine(GetProgramFilesDir(), "Intel", "Driver and Support Assistant");
        }

        public string GetOldDsaProgramFilesDir()
        {
            return Path.Combine(GetProgramFilesDir(), "Intel Driver and Support Assistant");
        }

        /// <summary>
        /// The old layout is removed first, then the current one. A directory that does not exist
        /// is skipped.
        /// </summary>
        public void DeleteDsaProgramFilesDirs()
        {
            DeleteFolderAndChildren(GetOldDsaProgramFilesDir());
            DeleteFolderAndChildren(GetCurrentDsaProgramFilesDir());
        }

        /// <summary>
        /// Cleans the DSA data directory. Files in Data and Logs are deleted only when they match
        /// known patterns. The Downloads subfolder is deleted entirely. The root is removed only if
        /// nothing is left, and a missing root means there is nothing to do.
        /// </summary>
        public void CleanDsaDirectory()
        {
            string dsaDirectoryPath = GetDsaDirectory();
            HelperMethods.LogMessage("Cleaning DSA directory at path " + dsaDirectoryPath);

            if (!Directory.Exists(dsaDirectoryPath))
            {
                return;
            }

            var dsaDirectory = new DirectoryInfo(dsaDirectoryPath);
            var subDirectories = dsaDirectory.EnumerateDirectories();
            foreach (var subDirectory in subDirectories)
            {
                 // Subdirectories with other names are left untouched, and their presence keeps
                 // the root directory in place.
                 if (subDirectory.Name.Equals("Data", StringComparison.OrdinalIgnoreCase))
                {
                    CleanDsaSubDirectory(subDirectory, DATA_DIRECTORY_FILE_PATTERNS);
                }
                else if (subDirectory.Name.Equals("Logs", StringComparison.OrdinalIgnoreCase))
                {
                    CleanLogsDirectory(subDirectory);
                }
                else if (subDirectory.Name.Equals("Downloads", StringComparison.OrdinalIgnoreCase))
                {
                    DeleteFolderAndChildren(Path.Combine(dsaDirectoryPath, subDirectory.Name));
                }
            }
            // A fresh enumeration runs here, so subdirectories removed above no longer count.
            DeleteDirectoryIfEmpty(dsaDirectory);
        }

        /// <summary>
        /// Cleans the custom downloads location from settings. Only its "Downloads" child is
        /// deleted, never the configured folder itself. When no setting exists, nothing happens.
        /// </summary>
        public void CleanDownloadsDirectory()
        {
            string? downloadsDirectoryPath = GetDownloadsDirectory();
            HelperMethods.LogMessage("Cleaning Downloads directory at path " + downloadsDirectoryPath);

            if (downloadsDirectoryPath is null)
            {
                return;
            }

            if (!Directory.Exists(downloadsDirectoryPath))
            {
                return;
            }

            var downloadsDirectory = new DirectoryInfo(downloadsDirectoryPath);
            var subDirectories = downloadsDirectory.EnumerateDirectories();
            var downloadsDirectoryToClean = subDirectories.FirstOrDefault(x => x.Name.Equals("Downloads", StringComparison.OrdinalIgnoreCase));
            if (downloadsDirectoryToClean != null)
            {
                DeleteFolderAndChildren(Path.Combine(downloadsDirectoryPath, downloadsDirectoryToClean.Name));
            }
        }

        /// <summary>
        /// Defaults to CommonApplicationData\Intel\DSA, such as C:\ProgramData\Intel\DSA. A null,
        /// empty or unreadable setting falls back to this default.
        /// </summary>
        private string GetDsaDirectory()
        {
            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Intel\DSA");
            try
            {
                var customLocation = _registryController.GetValue(Microsoft.Win32.RegistryHive.LocalMachine, IDSA_SETTINGS_KEY, DSA_DIRECTORY_SETTING_NAME);
                if (!string.IsNullOrEmpty(customLocation))
                {
                    path = customLocation;
                }
                else
                {
                    HelperMethods.LogMessage("DSA Directory setting is null. Using default value.");
                }
            }
            catch (Exception e)
            {
                HelperMethods.LogMessage($"Failed to get DSA directory from settings. Using default value. {e}");
            }
            return path;
        }

        /// <summary>
        /// Has no default. Only null counts as absent, and a read error also yields null.
        /// </summary>
        private string? GetDownloadsDirectory()
        {
            string? path = null;
            try
            {
                var customLocation = _registryController.GetValue(Microsoft.Win32.RegistryHive.LocalMachine, IDSA_SETTINGS_KEY, DOWNLOADS_DIRECTORY_SETTING_NAME);
                if (customLocation is not null)
                {
                    path = customLocation;
                }
                else
                {
                    HelperMethods.LogMessage("DSA Downloads Directory setting is null. No custom location.");
                }
            }
            catch (Exception e)
            {
                HelperMethods.LogMessage($"Failed to get DSA Downloads directory from settings. Defaulting to null. {e}");
            }
            return path;
        }

        /// <summary>
        /// Under Logs, only the Service and Local subdirectories are cleaned by pattern. Logs is
        /// then removed only if it ends up empty.
        /// </summary>
        private void CleanLogsDirectory(DirectoryInfo logsDirectory)
        {
            var subDirectories = logsDirectory.EnumerateDirectories();
            foreach (var subDirectory in subDirectories)
            {
                 if (subDirectory.Name.Equals("Service", StringComparison.OrdinalIgnoreCase))
                {
                    CleanDsaSubDirectory(subDirectory, LOGS_SERVICE_DIRECTORY_FILE_PATTERNS);
                }
                else if (subDirectory.Name.Equals("Local", StringComparison.OrdinalIgnoreCase))
                {
                    var localDirectorySubFolders = subDirectory.EnumerateDirectories();
                    // Installs is cleaned before Local's own files. If Installs empties and is
                    // deleted, Local can then pass its own emptiness check.
                    foreach (var installsDirectory in localDirectorySubFolders)
                    {
                        if (installsDirectory.Name.Equals("Installs", StringComparison.OrdinalIgnoreCase))
                        {
                            CleanDsaSubDirectory(installsDirectory, INSTALLS_DIRECTORY_FILE_PATTERNS);
                        }
                    }
                    CleanDsaSubDirectory(subDirectory, LOGS_LOCAL_DIRECTORY_FILE_PATTERNS);
                }
            }
            DeleteDirectoryIfEmpty(logsDirectory);
        }

        /// <summary>
        /// This method deletes all files within the passed-in directory that match the given regex patterns. It then attempts
        /// to remove the directory itself if there are no other files within the directory, but does not recursively remove sub-directories 
        /// </summary>
        private static void CleanDsaSubDirectory(DirectoryInfo subDirectory, List<string> filePatterns)
        {
            var files = subDirectory.EnumerateFiles();
            foreach (var file in files)
            {
                // The first matching pattern wins, and break ensures only one delete attempt per
                // file. "Tray3.log" in Logs\Local, for example, is matched by the second pattern.
                foreach (var filePattern in filePatterns)
                {
                    if (Regex.IsMatch(file.Name, filePattern, RegexOptions.IgnoreCase))
                    {
                        try
                        {
                            file.Delete();
                            HelperMethods.LogMessage("Deleted file " + file.Name);
                        }
                        catch (Exception e)
                        {
                            HelperMethods.LogMessage($"Failed to delete file: {file.FullName}. Exception: {e}");
                        }
                        break;
                    }
                }
            }
            DeleteDirectoryIfEmpty(subDirectory);
        }

        /// <summary>
        /// Deletes the passed in directory if it contains no files or folders. If an error occurs attempting to delete,
        /// the error is logged but no exception is thrown.
        /// </summary>
        private static void DeleteDirectoryIfEmpty(DirectoryInfo di)
        {
            // Calling truncated version of EnumerateFileSystemEntries method because it will return early
            // if there are any entries, which is more performative than listing all entries and then doing something
            // only if the count is 0
            if (!Directory.EnumerateFileSystemEntries(di.FullName).Any())
            {
                try
                {
                    Directory.Delete(di.FullName, true);
                    HelperMethods.LogMessage("Deleted folder " + di.FullName);
                }
                catch (Exception e)
                {
                    HelperMethods.LogMessage($"Failed to delete folder: {di.FullName}. Exception: {e}");
                }
            }
            else
            {
                HelperMethods.LogMessage(di.FullName + " is not empty and wasn't deleted");
            }
        }

        /// <summary>
        /// Deletes the directory recursively. A missing directory means nothing is done. A failure
        /// is logged, and anything not yet removed stays in place.
        /// </summary>
        private static void DeleteFolderAndChildren(string dir)
        {
            if (!Directory.Exists(dir))
            {
                return;
            }

            HelperMethods.LogMessage("Deleting files and directories in " + dir);
            try
            {
                Directory.Delete(dir, true);
                HelperMethods.LogMessage("Deleted folder " + dir);
            }
            catch (Exception e)
            {
                HelperMethods.LogMessage($"Failed to delete folder: {dir}. Exception: {e}");
            }
        }
    }
}
