/*
 * Gathers installation telemetry and sends it. Command-line arguments are parsed into
 * InstallationTelemetryDetails, and a GUID installation ID is kept under the HKLM DSA registry
 * key. Events are turned into request URIs from environment, resource, action and optional version
 * and result parts, then sent as GET requests through TelemetryNetworkController, which also holds
 * the user agent used by GetUserAgent and SetUserAgent. Callers can build that agent with
 * CreateUserAgent from an ID got from GetOrGenerateInstallationId before recording events. Most
 * public members log errors and return a default, while GetInstallationId throws instead.
 */
using System.Diagnostics;
using Intel.DSA.Common.Helpers;
using Intel.DSA.CommonCore.Enums;
using Intel.DSA.CommonCore.Helpers;
using Intel.DSA.CommonCore.Interfaces;
using System.IO;
using System;
using System.Threading.Tasks;
using Intel.DSA.CommonCore.Controllers.Computer;
using Intel.DSA.CommonCore.Controllers.Network;
using Intel.DSA.CommonCore.Models.Network;
using Intel.DSA.CommonCore.Models.Telemetry;
using Microsoft.Win32;
using System.Text;

namespace Intel.DSA.CommonCore.Controllers.Telemetry {
    public class InstallationTelemetryController {

        private readonly ILogging _logging;
        /// <summary>
        /// Not readonly so that SetRegistryController can replace it; every installation ID method
        /// goes through it.
        /// </summary>
        private IRegistry _registryController;
        /// <summary>
        /// Shared state for GetUserAgent, SetUserAgent and RecordEvent.
        /// </summary>
        private readonly TelemetryNetworkController _networkController;

        /// <summary>
        /// Builds its own registry and network controllers; only the logger is supplied.
        /// </summary>
        public InstallationTelemetryController(ILogging logging) {
            if (logging == null) {
                throw new ArgumentNullException("logging");
            }
            this._logging = logging;
            this._registryController = new RegistryController();
            this._networkController = new TelemetryNetworkController(logging);
        }

        /// <summary>
        /// Splits on single spaces only, so a quoted value that contains spaces becomes several
        /// tokens. A null commandLine throws inside the try, and an empty details object is
        /// returned.
        /// </summary>
        public InstallationTelemetryDetails GetDetailsFromCommandLine(string commandLine) {
            var res = new InstallationTelemetryDetails();
            try {
                res = GetDetailsFromArgs(commandLine.Split(' '));
            } catch (Exception e) {
                this._logging.TraceError("Failed to acquire telemetry detail args", e, GetType(), nameof(GetDetailsFromCommandLine));
            }
            return res;
        }

        /// <summary>
        /// Tries every TelemetryCommandLineArg member, using its Description as the flag; a null
        /// value from GetArgValue means the flag is absent. Each argument is handled in its own
        /// try, so a bad value, for example an environment of "prod2", only logs and leaves that
        /// one property unset while the rest are still filled.
        /// </summary>
        public InstallationTelemetryDetails GetDetailsFromArgs(string[] args) {
            var res = new InstallationTelemetryDetails();
            try {
                foreach (TelemetryCommandLineArg telemetryArg in Enum.GetValues(typeof(TelemetryCommandLineArg))) {
                    try {
                        var argFlag = telemetryArg.GetDescription();
                        var argContent = InstallationHelpers.GetArgValue(argFlag, args);
                        if (argContent == null) {
                            continue;
                        }
                        PopulateDetail(telemetryArg, argContent, res);
                    } catch (Exception e) {
                        this._logging.TraceError($"Error telemetry detail arg {telemetryArg}", e, GetType(), nameof(GetDetailsFromArgs));
                    }
                }
            } catch (Exception e) {
                this._logging.TraceError("Failed to acquire telemetry detail args", e, GetType(), nameof(GetDetailsFromArgs));
            }
            return res;
        }

        /// <summary>
        /// Throws with a specific message when the key is missing, the string value is missing, or
        /// the text is not a hyphenated GUID. The value is parsed and reformatted, so a stored ID
        /// written with uppercase hex letters comes back in lowercase.
        /// </summary>
        public string GetInstallationId() {
            if (!this._registryController.DoesKeyExist(RegistryHive.LocalMachine, "Software\\Intel\\Driver and Support Assistant")) {
                throw new Exception("Software\\Intel\\Driver and Support Assistant registry key does not exist");
            }
            if (!this._registryController.DoesValueExist(RegistryHive.LocalMachine, "Software\\Intel\\Driver and Support Assistant", "InstallationId", RegistryValueKind.String, out _)) {
                throw new Exception("InstallationId registry value does not exist");
            }
            var res = this._registryController.GetStringValue(RegistryHive.LocalMachine, "Software\\Intel\\Driver and Support Assistant", "InstallationId");
            if (string.IsNullOrEmpty(res) || !IsValidInstallationId(res)) {
                throw new Exception($"{res} is not a valid installation ID");
            }
            return FormatGuid(new Guid(res));
        }

        /// <summary>
        /// Any read failure, whether a missing key, a missing value or a bad format, is replaced by
        /// a fresh GUID that is written to the registry. The fresh ID is returned even when that
        /// write fails, and in that case the next call generates yet another one.
        /// </summary>
        public string GetOrGenerateInstallationId() {
            string res;
            Guid guid;
            try {
                res = GetInstallationId();
            } catch (Exception e) {
                this._logging.TraceError(e, GetType(), nameof(GetOrGenerateInstallationId));
                guid = Guid.NewGuid();
                SetInstallationIdInternal(guid);
                res = FormatGuid(guid);
            }
            return res;
        }

        public UserAgent GetUserAgent() {
            return this._networkController.GetUserAgent();
        }

        /// <summary>
        /// Never throws. Building the URI, a false send result and any exception are all only
        /// logged. A null sourceEnvironment is treated as Production in GetRequest.
        /// </summary>
        public async Task RecordEvent(TelemetryResource resource, TelemetryAction action, SourceEnvironment? sourceEnvironment, string toVersion = null, string result = null, string resultDetail = null) {
            try {
                var req = GetRequest(resource, action, sourceEnvironment, toVersion, result, resultDetail);
                var recordEventRes = await this._networkController.SendGetRequest(req);
                if (!recordEventRes) {
                    this._logging.TraceError("Failed to record event", GetType(), nameof(RecordEvent));
                }
            } catch (Exception e) {
                this._logging.TraceError("Failed to record event", e, GetType(), nameof(RecordEvent));
            }
        }

        /// <summary>
        /// Converts the enums to strings with description extensions. Optional enums left null stay
        /// null in the agent, and nothing is validated here.
        /// </summary>
        public static UserAgent CreateUserAgent(TelemetryProgramName programName, string programVersion, string installationId, TelemetryInvokedProgramName? invokedProgram = null, TelemetryRequestInitiator? requestInitiator = null, string installedDsaVersion = null) {
            return new UserAgent {
                ProgramName = programName.GetDescription(),
                ProgramVersion = programVersion,
                InvokedProgram = invokedProgram?.GetInstallationTelemetryDescription(),
                RequestInitiator = requestInitiator?.GetInstallationTelemetryDescription(),
                InstalledDsaVersion = installedDsaVersion,
                InstallationId = installationId
            };
        }

        /// <summary>
        /// Returns false when the network controller refuses the agent (logged as already set) or
        /// throws.
        /// </summary>
        public bool SetUserAgent(UserAgent userAgent) {
            bool res = false;
            try {
                res = this._networkController.SetUserAgent(userAgent);
                if (!res) {
                    this._logging.TraceWarning("Failed to set user agent, already set previously", GetType(), nameof(SetUserAgent));
                }
            } catch (Exception e) {
                this._logging.TraceError("Failed to set user agent", e, GetType(), nameof(SetUserAgent));
            }
            return res;
        }

        /// <summary>
        /// A case-insensitive match with the stored value returns true without writing. Otherwise
        /// the ID is validated and written. If reading the current value throws, nothing is written
        /// and false is returned.
        /// </summary>
        public bool SetInstallationId(string installationId) {
            try {
                if (string.Compare(this._registryController.GetStringValue(RegistryHive.LocalMachine, "Software\\Intel\\Driver and Support Assistant", "InstallationId"), installationId, StringComparison.OrdinalIgnoreCase) == 0) {
                    return true;
                }
                return this.SetInstallationIdInternal(installationId);
            } catch (Exception e) {
                this._logging.TraceError("Failed to set installation id", e, GetType(), nameof(SetInstallationId));
            }
            return false;
        }

        /// <summary>
        /// Produces 36 characters: 32 hex digits in 8-4-4-4-12 groups joined by hyphens, without
        /// braces.
        /// </summary>
        public static string FormatGuid(Guid guid) {
            // D lower case https://learn.microsoft.com/en-us/dotnet/standard/base-types/standard-guid-format-specifiers#d-format-specifier
            return guid.ToString("D");
        }

        /// <summary>
        /// Probes DSATray.exe in the main install folder first, then in the x86 subfolder, and
        /// returns the ProductVersion of the first file found. An exception in either probe only
        /// skips it, and null means neither file was found.
        /// </summary>
        public static string GetInstalledDsaVersion() {
            try {
                var dsaTray = Path.Combine(CommonConstants.ProgramFilesDir, "Intel\\Driver and Support Assistant", "DSATray.exe");
                if (File.Exists(dsaTray)) {
                    var tray = FileVersionInfo.GetVersionInfo(dsaTray);
                    return tray.ProductVersion;
                }
            } catch { }
            try {
                var dsaTrayX86 = Path.Combine(CommonConstants.ProgramFilesDir, "Intel\\Driver and Support Assistant\\x86", "DSATray.exe");
                if (File.Exists(dsaTrayX86)) {
                    var tray = FileVersionInfo.GetVersionInfo(dsaTrayX86);
                    return tray.ProductVersion;
                }
            } catch { }
            return null;
        }

        /// <summary>
        /// Replaces the registry access used by GetInstallationId, SetInstallationId and the
        /// internal writer.
        /// </summary>
        internal void SetRegistryController(IRegistry registryController) {
            this._registryController = registryController;
        }

        /// <summary>
        /// Accepts only the hyphenated form, so a braced GUID such as "{…}" or 32 bare hex digits
        /// is rejected, and so is null.
        /// </summary>
        internal static bool IsValidInstallationId(string installationId) {
            if (!Guid.TryParseExact(installationId, "D", out _)) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Path shape is base/resource/action[/toVersion][/result[/resultDetail]]. For example,
        /// toVersion "2.1", result null and resultDetail "x" give base/resource/action/2.1, because
        /// resultDetail is appended only when result is present. Values are inserted as they are. A
        /// malformed result makes the Uri constructor throw, which RecordEvent catches.
        /// </summary>
        internal Uri GetRequest(TelemetryResource resource, TelemetryAction action, SourceEnvironment? sourceEnvironment, string toVersion = null, string result = null, string resultDetail = null) {
            // Build telemetry log request
            var requestPath = new StringBuilder();
            if(sourceEnvironment == null) {
                sourceEnvironment = SourceEnvironment.Production;
            }
            var resourceString = resource.GetInstallationTelemetryDescription();
            var actionString = action.GetInstallationTelemetryDescription();
            requestPath.Append($"{GetRequestBase(sourceEnvironment.Value)}/{resourceString}/{actionString}");
            if (!string.IsNullOrEmpty(toVersion)) {
                requestPath.Append($"/{toVersion}");
            }
            if (!string.IsNullOrEmpty(result)) {
                requestPath.Append($"/{result}");
                if (!string.IsNullOrEmpty(resultDetail)) {
                    requestPath.Append($"/{resultDetail}");
                }
            }
            return new Uri(requestPath.ToString());
        }

        /// <summary>
        /// The bool result of the string overload is discarded here; failures are already logged
        /// there.
        /// </summary>
        private void SetInstallationIdInternal(Guid installationId) {
            this.SetInstallationIdInternal(FormatGuid(installationId));
        }

        /// <summary>
        /// Validates before touching the registry and creates the key if needed before writing the
        /// value. Any failure is logged and returns false.
        /// </summary>
        private bool SetInstallationIdInternal(string installationId) {
            try {
                if (!IsValidInstallationId(installationId)) {
                    throw new Exception($"The provided installation ID {installationId} is invalid");
                }
                this._registryController.CreateKeyIfNotExist(RegistryHive.LocalMachine, "Software\\Intel\\Driver and Support Assistant");
                this._registryController.SetStringValue(RegistryHive.LocalMachine, "Software\\Intel\\Driver and Support Assistant", "InstallationId", installationId);
                return true;
            } catch (Exception e) {
                this._logging.TraceError("Failed to set installation ID in registry", e, GetType(), nameof(SetInstallationIdInternal));
            }
            return false;
        }

        /// <summary>
        /// Dev, Qa and Staging have their own bases. Production and any other value fall through to
        /// the default base.
        /// </summary>
        private string GetRequestBase(SourceEnvironment sourceEnvironment) {
            switch (sourceEnvironment) {
                case SourceEnvironment.Dev:
                    return "https://telemetry-dev.example/v2";
                case SourceEnvironment.Qa:
                    return "https://telemetry-qa.example/v2";
                case SourceEnvironment.Staging:
                    return "https://telemetry-preprod.example/v2";
                default:
                    return "https://telemetry.example/v2";
            }
        }

        /// <summary>
        /// Parsing ignores case, and Enum.Parse also accepts numbers, so "1" for the environment
        /// yields Qa. Unparsable text throws here and is caught per argument by GetDetailsFromArgs,
        /// as is the exception for any member not listed.
        /// </summary>
        private void PopulateDetail(TelemetryCommandLineArg telemetryArg, string argContent, InstallationTelemetryDetails telemetryDetails) {
            switch (telemetryArg) {
                case TelemetryCommandLineArg.DsaSourceEnvironment:
                    telemetryDetails.SourceEnvironment = (SourceEnvironment)Enum.Parse(typeof(SourceEnvironment), argContent, ignoreCase: true);
                    break;

                case TelemetryCommandLineArg.DsaInvokedProgramName:
                    telemetryDetails.InvokedProgramName = (TelemetryInvokedProgramName)Enum.Parse(typeof(TelemetryInvokedProgramName), argContent, ignoreCase: true);
                    break;

                case TelemetryCommandLineArg.DsaRequestInitiator:
                    telemetryDetails.RequestInitiator = (TelemetryRequestInitiator)Enum.Parse(typeof(TelemetryRequestInitiator), argContent, ignoreCase: true);
                    break;

                default:
                    throw new Exception($"Unsupported arg {telemetryArg}");
            }
        }
    }
}
