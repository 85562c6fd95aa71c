/*
 * Reads and writes Windows registry values and keys through Microsoft.Win32, picking the registry
 * view from the operating system's bitness. Most hive-based methods go through OpenBaseKey, which
 * keeps one base key per hive in a static dictionary shared by every instance, so those keys stay
 * open and are reused. GetRegistryKey and CreateKeyIfNotExist instead open fresh base keys on each
 * call, and GetRegistryKey searches the 64-bit view before the 32-bit one. Typed getters check the
 * stored value kind and throw InvalidCastException on a mismatch, while DoesValueExist and
 * DoesKeyExist swallow exceptions and report false.
 */
using System;
using System.Collections.Generic;
using Intel.DSA.CommonCore.Models.Exceptions;
using Intel.DSA.CommonCore.Interfaces;
using Microsoft.Win32;

namespace Intel.DSA.CommonCore.Controllers.Computer
{
    public class BaseRegistryController : IBaseRegistry
    {
        /// <summary>
        /// Shared by all instances; this class never removes or disposes entries, so later calls
        /// for the same hive get the same open RegistryKey.
        /// </summary>
        private static readonly Dictionary<RegistryHive, RegistryKey> _baseKeys = new Dictionary<RegistryHive, RegistryKey>();

        public const string DOT_NET_FRAMEWORK_VERSIONS_SUBKEY = @"SOFTWARE\Microsoft\NET Framework Setup\NDP\";
        public const string INTERNET_BROWSERS_SUBKEY = @"SOFTWARE\Clients\StartMenuInternet\";
        public const string INTERNET_EXPLORE_VERSION_SUBKEY = @"SOFTWARE\Microsoft\Internet Explorer";

        /// <summary>
        /// Opens the subkey writable and writes the value with the given kind. A missing subkey
        /// raises OpenSubKeyFailedException naming the hive and path, and the subkey is not
        /// created.
        /// </summary>
        public void SetValue(RegistryHive hive, string key, string name, RegistryValueKind valueKind, object value)
        {
            RegistryKey baseKey = OpenBaseKey(hive);
            using (RegistryKey subKey = baseKey.OpenSubKey(key, true))
            {
                if (subKey == null)
                {
                    throw new OpenSubKeyFailedException($"{hive}\\{key}");
                }

                subKey.SetValue(name, value, valueKind);
            }
        }

        public void SetStringValue(RegistryHive hive, string subkey, string valueName, string valueData)
        {
            SetValue(hive, subkey, valueName, RegistryValueKind.String, valueData);
        }

        /// <summary>
        /// Stores the int as REG_DWORD, the only kind GetIntValue accepts when reading it back.
        /// </summary>
        public void SetIntvalue(RegistryHive hive, string subkey, string valueName, int valueData)
        {
            SetValue(hive, subkey, valueName, RegistryValueKind.DWord, valueData);
        }

        /// <summary>
        /// A missing subkey and a missing value both yield null, because key?.GetValue
        /// short-circuits to null before the kind check runs.
        /// </summary>
        public string? GetStringValue(RegistryHive hive, string subkey, string valueName)
        {
            RegistryKey baseKey = OpenBaseKey(hive);
            using (RegistryKey? key = baseKey.OpenSubKey(subkey))
            {
                object? value = key?.GetValue(valueName);
                if (value == null)
                {
                    return null;
                }

                // verify the data is indeed a string
                RegistryValueKind valueKind = key.GetValueKind(valueName);
                // Any kind other than REG_SZ, including REG_EXPAND_SZ, throws rather than being
                // converted.
                if (valueKind != RegistryValueKind.String)
                {
                    throw new InvalidCastException($"{key}\\{valueName} is {valueKind} not REG_SZ");
                }

                return value as string;
            }
        }

        /// <summary>
        /// Same checks as the hive overload, but on a key the caller opened and still owns; this
        /// method does not dispose it.
        /// </summary>
        public string? GetStringValue(RegistryKey key, string valueName)
        {
            object? value = key.GetValue(valueName);
            if (value == null)
            {
                return null;
            }

            // verify the data is indeed a string
            RegistryValueKind valueKind = key.GetValueKind(valueName);
            if (valueKind != RegistryValueKind.String)
            {
                throw new InvalidCastException($"{key}\\{valueName} is {valueKind} not REG_SZ");
            }

            return value as string;
        }

        /// <summary>
        /// Returns null when the value is absent; otherwise it requires REG_MULTI_SZ and returns
        /// the string array the registry API produced.
        /// </summary>
        public string[]? GetMultiStringValue(RegistryKey key, string valueName)
        {
            object? value = key.GetValue(valueName);
            if (value == null)
            {
                return null;
            }

            RegistryValueKind valueKind = key.GetValueKind(valueName);
            // verify the data is indeed a multi-string
            if (valueKind != RegistryValueKind.MultiString)
            {
                throw new InvalidCastException($"ValueKind is {valueKind} not REG_MULTI_SZ for: {key}\\{valueName}");
            }

            return value as string[];
        }

        /// <summary>
        /// Searches only the view cached by OpenBaseKey, so on a 64-bit OS it never falls back to
        /// the 32-bit view the way GetRegistryKey does. The caller must dispose the returned key.
        /// </summary>
        public RegistryKey? GetRegistryKeyNo32BitOn64Bit(RegistryHive hive, string subkey)
        {
            RegistryKey baseKey = OpenBaseKey(hive);
            return baseKey.OpenSubKey(subkey);
        }

        /// <summary>
        /// Tries each base key from OpenBaseKeyList in order and returns the first subkey that
        /// opens, or null if none do. Example: on a 64-bit OS with force32Bit false, a key present
        /// only in the 32-bit view is missed by the Registry64 attempt and found by the Registry32
        /// one. The returned key belongs to the caller.
        /// </summary>
        public RegistryKey? GetRegistryKey(RegistryHive hive, string key, bool force32Bit = false, bool writeAccess = false)
        {
            List<RegistryKey> baseKeys = OpenBaseKeyList(hive, force32Bit);

            foreach (RegistryKey baseKey in baseKeys)
            {
                RegistryKey? subKey = baseKey.OpenSubKey(key, writeAccess);
                if (subKey != null)
                {
                    return subKey;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the cached base key for the hive, or opens one in the native view (Registry64 on
        /// a 64-bit OS, otherwise Registry32) and caches it for later calls.
        /// </summary>
        public RegistryKey OpenBaseKey(RegistryHive hive)
        {
            if (_baseKeys.ContainsKey(hive))
            {
                return _baseKeys[hive];
            }

            RegistryKey registryKey;
            if (Environment.Is64BitOperatingSystem)
            {
                registryKey = RegistryKey.OpenBaseKey(hive, RegistryView.Registry64);
            }
            else
            {
                registryKey = RegistryKey.OpenBaseKey(hive, RegistryView.Registry32);
            }

            _baseKeys.Add(hive, registryKey);
            return registryKey;
        }

        /// <summary>
        /// Returns true only when the value exists and its kind equals valueKind. The out value is
        /// filled whenever the value was read, even when the kind does not match and false is
        /// returned. Any exception, such as denied access, also yields false.
        /// </summary>
        public bool DoesValueExist(RegistryHive hive, string subkey, string valueName, RegistryValueKind valueKind, out object? value)
        {
            value = null;
            try
            {
                RegistryKey baseKey = OpenBaseKey(hive);
                using (RegistryKey? key = baseKey.OpenSubKey(subkey))
                {
                    value = key?.GetValue(valueName);
                    if (value == null)
                    {
                        return false;
                    }

                    RegistryValueKind currentValueKind = key.GetValueKind(valueName);
                    return currentValueKind == valueKind;
                }
            }
            catch
            {
                // Ignore exceptions
            }

            return false;
        }

        /// <summary>
        /// Reports whether the subkey opens for reading; any exception is treated as the key not
        /// existing.
        /// </summary>
        public bool DoesKeyExist(RegistryHive hive, string key)
        {
            bool exist = false;
            try
            {
                RegistryKey baseKey = OpenBaseKey(hive);
                using (RegistryKey? subKey = baseKey.OpenSubKey(key))
                {
                    exist = subKey != null;
                }
            }
            catch
            {
                // Do nothing
            }

            return exist;
        }

        /// <summary>
        /// Requires REG_DWORD, whose boxed int then converts through as int?; an absent value
        /// returns null.
        /// </summary>
        public int? GetIntValue(RegistryKey key, string valueName)
        {
            object? value = key.GetValue(valueName);
            if (value == null)
            {
                return null;
            }

            // verify the data is indeed an int
            RegistryValueKind valueKind = key.GetValueKind(valueName);
            if (valueKind != RegistryValueKind.DWord)
            {
                throw new InvalidCastException($"{key}\\{valueName} is {valueKind} not REG_DWORD");
            }

            return value as int?;
        }

        /// <summary>
        /// Returns null for a missing subkey before delegating, so only a present value of the
        /// wrong kind throws.
        /// </summary>
        public int? GetIntValue(RegistryHive hive, string subkey, string valueName)
        {
            RegistryKey baseKey = OpenBaseKey(hive);
            using (RegistryKey? key = baseKey.OpenSubKey(subkey))
            {
                if (key == null)
                {
                    return null;
                }

                return GetIntValue(key, valueName);
            }
        }

        /// <summary>
        /// Opens its own base key rather than the cached one, so disposing it here leaves the cache
        /// intact. An existing key is left untouched, and a newly created key has its handle
        /// released at once.
        /// </summary>
        public void CreateKeyIfNotExist(RegistryHive hive, string registrySubKey)
        {
            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(hive, Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32))
            {
                using RegistryKey? existingKey = baseKey.OpenSubKey(registrySubKey);
                if (existingKey == null)
                {
                    baseKey.CreateSubKey(registrySubKey)?.Dispose();
                }
            }
        }

        /// <summary>
        /// Builds the search order for GetRegistryKey: Registry64 then Registry32 on a 64-bit OS,
        /// or only Registry32 when force32Bit is set or the OS is 32-bit. Example: force32Bit true
        /// on a 64-bit OS gives a one-element list.
        /// </summary>
        private static List<RegistryKey> OpenBaseKeyList(RegistryHive hive, bool force32Bit = false)
        {
            List<RegistryKey> basekeyList = new List<RegistryKey>();
            if (Environment.Is64BitOperatingSystem && !force32Bit)
            {
                // NOTE: we always try the 64-bit view first, because the logic for finding things is to use the 64-bit
                // registry from 64-bit apps.  this has the benefit that Wow6432Node entries will automatically be found
                RegistryKey key64 = RegistryKey.OpenBaseKey(hive, RegistryView.Registry64);
                basekeyList.Add(key64);
            }

            RegistryKey key32 = RegistryKey.OpenBaseKey(hive, RegistryView.Registry32);
            basekeyList.Add(key32);

            return basekeyList;
        }
    }
}
