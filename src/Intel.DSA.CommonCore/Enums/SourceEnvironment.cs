/*
 * Telemetry target environments with display descriptions. GetRequestBase maps each one to a
 * request base, and Production is the zero default.
 */
using System.ComponentModel;

namespace Intel.DSA.CommonCore.Enums {
    public enum SourceEnvironment {
        [Description("Production")]
        Production = 0,
        [Description("QA")]
        Qa = 1,
        [Description("Development")]
        Dev = 2,
        [Description("Staging")]
        Staging = 3,
    }
}
