/*
 * Names the command-line arguments passed in from updaters. Each Description attribute repeats its
 * member name exactly, so reading the description gives the same text as the enum name.
 */
using System.ComponentModel;

namespace Intel.DSA.CommonCore.Enums {
    /// <summary>
    /// Specifies an input type from an updater (Uninstaller, DSAInstaller, etc)
    /// </summary>
    public enum TelemetryCommandLineArg {
        /// <summary>
        /// Members count up implicitly from DsaInstalledVersion 0 to DsaToVersion 7.
        /// </summary>
        [Description("DsaInstalledVersion")]
        DsaInstalledVersion = 0,
        [Description("DsaInstallationId")]
        DsaInstallationId,
        [Description("DsaResource")]
        DsaResource,
        [Description("DsaAction")]
        DsaAction,
        [Description("DsaSourceEnvironment")]
        DsaSourceEnvironment,
        [Description("DsaInvokedProgramName")]
        DsaInvokedProgramName,
        [Description("DsaRequestInitiator")]
        DsaRequestInitiator,
        [Description("DsaToVersion")]
        DsaToVersion
    }
}
