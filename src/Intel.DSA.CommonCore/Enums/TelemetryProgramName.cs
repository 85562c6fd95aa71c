/*
 * Program-name enum with one member, DsaUninstaller, numbered 1.
 */
using System.ComponentModel;

namespace Intel.DSA.CommonCore.Enums {
    public enum TelemetryProgramName {
        [Description("DSAUninstaller")]
        DsaUninstaller = 1
    }
}
