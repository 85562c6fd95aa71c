/*
 * Reboot reasons as combinable bit flags on an unsigned 64-bit base, so both set gives 3.
 */
using System;

namespace Intel.DSA.CommonCore.Enums {
    [Flags]
    public enum RebootReason : ulong {
        None = 0,
        RestartInitiated = 1,
        RestartRequired = 2,
    }
}
