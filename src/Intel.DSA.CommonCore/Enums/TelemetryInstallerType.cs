/*
 * Installer-type enum whose only member, Uninstaller, has value 1.
 */
using System.ComponentModel;

namespace Intel.DSA.CommonCore.Enums {
    public enum TelemetryInstallerType {
        [Description("Uninstaller")]
        Uninstaller = 1
    }
}
