/*
 * Opens a registry key, optionally in the 32-bit view or writable, possibly null.
 */
using Microsoft.Win32;

namespace Intel.DSA.CommonCore.Interfaces {
    public interface IBaseRegistry {
        RegistryKey? GetRegistryKey(RegistryHive hive, string key, bool force32Bit = false, bool writeAccess = false);
    }
}
