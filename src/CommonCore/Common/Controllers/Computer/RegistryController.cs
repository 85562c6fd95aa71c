/*
 * Adds write-side operations and value comparison to the shared registry base: removing a value or
 * a whole subkey under a hive, and checking that a stored value has an expected kind and content.
 * The delete methods start from OpenBaseKey for the hive. DoesValueMatch relies on the base
 * class's DoesValueExist to fetch the data before comparing it according to its kind.
 */
using System;
using Intel.DSA.CommonCore.Interfaces;
using Intel.DSA.CommonCore.Models.Exceptions;
using Microsoft.Win32;

namespace Intel.DSA.CommonCore.Controllers.Computer
{
    public class RegistryController: BaseRegistryController, IRegistry, IBaseRegistry
    {
        public void DeleteValue(RegistryHive hive, string subkey, string valueName)
        {
            RegistryKey baseKey = OpenBaseKey(hive);
            // The subkey is opened writable because deleting a value needs write access. A missing
            // subkey gives null, and the call then does nothing.
            using (RegistryKey? key = baseKey.OpenSubKey(subkey, true))
            {
                // Passing false means a missing value is ignored instead of throwing.
                key?.DeleteValue(valueName, false);
            }
        }

        public void DeleteKey(RegistryHive hive, string subkey)
        {
            RegistryKey baseKey = OpenBaseKey(hive);
            // This overload throws if the subkey does not exist or still has child subkeys.
            baseKey.DeleteSubKey(subkey);
        }

        public bool DoesValueMatch(RegistryHive hive, string subkey, string valueName, RegistryValueKind valueKind, object value)
        {
            // When DoesValueExist reports no match for the name and kind, the answer is false
            // before any cast is tried.
            if (!DoesValueExist(hive, subkey, valueName, valueKind, out object? data))
            {
                return false;
            }
            
            switch (valueKind)
            {
                case RegistryValueKind.String:
                case RegistryValueKind.ExpandString:
                    return value as string == data as string;
                case RegistryValueKind.DWord:
                    // The expected value must be boxed as the same type (int here, long for
                    // QWord), otherwise the unboxing cast throws InvalidCastException.
                    return (int)value == (int)data;
                case RegistryValueKind.QWord:
                    return (long)value == (long)data;
                case RegistryValueKind.MultiString:
                    // Order matters: ["a","b"] against ["b","a"] fails at index 0 even though both
                    // arrays hold the same strings.
                    string[] arrayA = (string[])value;
                    string[] arrayB = (string[])data;
                    if (arrayA.Length != arrayB.Length)
                    {
                        return false;
                    }
                    for (int i = 0; i < arrayA.Length; i++)
                    {
                        if (arrayA[i] != arrayB[i])
                        {
                            return false;
                        }
                    }
                    return true;
                case RegistryValueKind.None:
                case RegistryValueKind.Binary:
                    // None and Binary are both compared byte by byte as byte arrays.
                    byte[] bytesA = (byte[])value;
                    byte[] bytesB = (byte[])data;
                    if (bytesA.Length != bytesB.Length)
                    {
                        return false;
                    }
                    for (int i = 0; i < bytesA.Length; i++)
                    {
                        if (bytesA[i] != bytesB[i])
                        {
                            return false;
                        }
                    }
                    return true;
                case RegistryValueKind.Unknown:
                default:
                    // Unknown and any kind not listed cannot be compared, so they raise
                    // UnsupportedRegistryValueKindException.
                    throw new UnsupportedRegistryValueKindException(valueKind.ToString());
            }
        }
    }
}
