/*
 * Request-initiator enum with one member, User, numbered 1.
 */
using System.ComponentModel;

namespace Intel.DSA.CommonCore.Enums {
    public enum TelemetryRequestInitiator {
        [Description("User")]
        User = 1
    }
}
