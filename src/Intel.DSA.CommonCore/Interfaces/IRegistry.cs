/*
 * Registry contract for testing keys and values, reading and writing string values, and creating
 * keys; DoesValueExist also passes back the found value, which may be null.
 */
using Microsoft.Win32;

namespace Intel.DSA.CommonCore.Interfaces {
    public interface IRegistry {
        bool DoesKeyExist(RegistryHive hive, string key);

        bool DoesValueExist(RegistryHive hive, string subkey, string valueName, RegistryValueKind valueKind, out object? value);

        string? GetStringValue(RegistryHive hive, string subkey, string valueName);

        void CreateKeyIfNotExist(RegistryHive hive, string registrySubKey);

        void SetStringValue(RegistryHive hive, string subkey, string valueName, string valueData);
    }
}
