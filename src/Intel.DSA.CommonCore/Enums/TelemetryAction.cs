/*
 * Telemetry outcomes whose descriptions equal their member names. Error is -1 and value 1 is not
 * used.
 */
using System.ComponentModel;

namespace Intel.DSA.CommonCore.Enums {
    public enum TelemetryAction {
        [Description("Error")]
        Error = -1,
        [Description("Success")]
        Success = 0,
        [Description("Cancel")]
        Cancel = 2,
        [Description("SystemError")]
        SystemError = 3,
        [Description("SystemBlock")]
        SystemBlock = 4
    }
}
