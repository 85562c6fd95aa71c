/*
 * Reads telemetry environment settings from the LocalMachine registry under the settings key,
 * through the injected registry wrapper. GetSourceEnvironment first calls GetDataEnvironmentFlag
 * and reads and parses the SourceEnvironment value only when that flag is set. Both methods catch
 * exceptions from these reads, log them through the injected logger and fall back to false or
 * Production.
 */
using Intel.DSA.CommonCore.Enums;
using Intel.DSA.CommonCore.Helpers;
using Intel.DSA.CommonCore.Interfaces;
using Microsoft.Win32;
using System;

namespace Intel.DSA.CommonCore.Controllers.Telemetry {
    public partial class TelemetrySettingsReadController : ISettingsRead {

        private readonly IRegistry _registryController;
        private readonly ILogging _logging;

        public const string SOURCE_ENVIRONMENT_SETTING_NAME = "SourceEnvironment";
        public const string DATA_ENVIRONMENT_SETTING_NAME = "DataEnvironment";

        public TelemetrySettingsReadController(ILogging logging, IRegistry registryController) {
            // Only the logger is checked for null here; the registry wrapper is stored as passed.
            this._logging = logging ?? throw new ArgumentNullException("logging");
            this._registryController = registryController;
        }

        public bool GetDataEnvironmentFlag() {
            try {
                // Only the existence of a String-kind value is tested. The out value is discarded,
                // so the stored text does not affect the flag.
                return this._registryController.DoesValueExist(RegistryHive.LocalMachine, CommonConstants.IDSA_SETTINGS_KEY, DATA_ENVIRONMENT_SETTING_NAME, RegistryValueKind.String, out _);
            } catch (Exception e) {
                this._logging.TraceError($"Unable to get {DATA_ENVIRONMENT_SETTING_NAME} setting", e, GetType(), nameof(GetDataEnvironmentFlag));
                return false;
            }
        }

        public SourceEnvironment GetSourceEnvironment() {
            // When the DataEnvironment flag is absent, SourceEnvironment is never read and the
            // result is Production.
            if (!GetDataEnvironmentFlag()) {
                return SourceEnvironment.Production;
            }
            try {
                var sourceEnvs = this._registryController.GetStringValue(RegistryHive.LocalMachine, CommonConstants.IDSA_SETTINGS_KEY, SOURCE_ENVIRONMENT_SETTING_NAME);
                // A missing value and unparsable text both throw inside the try block, so the
                // catch below logs them and returns Production.
                if (sourceEnvs == null) {
                    throw new ArgumentOutOfRangeException("No value for SourceEnvironment in registry");
                }
                if (!int.TryParse(sourceEnvs, out var sourceEnvInt)) {
                    throw new ArgumentOutOfRangeException($"Failed to parse an int from SourceEnvironment");
                }
                // A number that parses but matches no enum member, for example 99 if
                // SourceEnvironment defines no such member, is logged and mapped to Production
                // without going through the catch.
                if (!Enum.IsDefined(typeof(SourceEnvironment), sourceEnvInt)) {
                    this._logging.TraceError($"{sourceEnvInt} is not a valid {SOURCE_ENVIRONMENT_SETTING_NAME} setting", GetType(), nameof(GetSourceEnvironment));
                    return SourceEnvironment.Production;
                }
                return (SourceEnvironment)sourceEnvInt;
            } catch (Exception e) {
                this._logging.TraceError($"Unable to get {SOURCE_ENVIRONMENT_SETTING_NAME} setting", e, GetType(), nameof(GetSourceEnvironment));
                return SourceEnvironment.Production;
            }
        }
    }
}
