/*
 * Records an uninstall result string tagged with a TelemetryInstallerType.
 */
using Intel.DSA.CommonCore.Enums;

namespace Intel.DSA.CommonCore.Interfaces {
    public interface ITelemetry {
        void RecordAppUninstall(string uninstallResult, TelemetryInstallerType source);
    }
}
