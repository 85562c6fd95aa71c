/*
 * Telemetry resource enum whose only member, Uninstaller, is 1.
 */
using System.ComponentModel;

namespace Intel.DSA.CommonCore.Enums {
    public enum TelemetryResource {
        [Description("Uninstaller")]
        Uninstaller = 1
    }
}
