/*
 * Invoked-program enum with one member, DsaUninstaller, numbered 1.
 */
using System.ComponentModel;

namespace Intel.DSA.CommonCore.Enums {
    public enum TelemetryInvokedProgramName {
        [Description("DSAUninstaller")]
        DsaUninstaller = 1
    }
}
