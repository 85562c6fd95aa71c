using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Versioning;
using System.Text.RegularExpressions;
using Intel.DSA.CommonCore.Interfaces;
using Microsoft.Win32;

namespace Intel.DSA.CommonCore.Controllers.Computer
{
    /// <summary>
    /// Adds deletion and subkey searches to BaseRegistryController, always through the cached base
    /// key for the OS bitness.
    /// </summary>
    [SupportedOSPlatform("windows")]
    public class UninstallerRegistryController : BaseRegistryController, IBaseRegistry
    {
        /// <summary>
        /// Returns an empty list when the subkey is missing, since the null key throws inside the
        /// try. The subkey is opened for writing, so a key without write access also gives an empty
        /// list.
        /// </summary>
        public List<string> GetAllValues(RegistryHive hive, string subkey)
        {
            try
            {
                RegistryKey baseKey = OpenBaseKey(hive);
                using (RegistryKey? key = baseKey.OpenSubKey(subkey, true))
                {
                    return key.GetValueNames().ToList<string>();
                }
            }
            catch
            {
                // Keep quiet.
            }
            return new List<string>();
        }
        /// <summary>
        /// Returns false when the subkey or the value is missing. The subkey is opened for writing
        /// before the check.
        /// </summary>
        public bool DeleteValue(RegistryHive hive, string subkey, string valueName)
        {
            RegistryKey baseKey = OpenBaseKey(hive);
            using (RegistryKey? key = baseKey.OpenSubKey(subkey, true))
            {
                if (key?.GetValue(valueName) != null)
                {
                    key.DeleteValue(valueName);
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Removes subkey and everything under it. The probe handle is closed before
        /// DeleteSubKeyTree runs, so no handle from this method stays open on the key being
        /// removed. Returns false when either key is missing.
        /// </summary>
        public bool DeleteSubKey(RegistryHive hive, string key, string subkey)
        {
            RegistryKey baseKey = OpenBaseKey(hive);
            using (RegistryKey? parentKey = baseKey.OpenSubKey(key, true))
            {
                RegistryKey? subKeyToDelete = parentKey?.OpenSubKey(subkey, false);
                subKeyToDelete?.Dispose();
                if (subKeyToDelete != null)
                {
                    parentKey.DeleteSubKeyTree(subkey);
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Lists direct children of path whose valueName equals valueData, ignoring case. Values of
        /// any kind other than string and string array never match.
        /// </summary>
        public List<string> GetSubkeyInSearchPathWithMatchingValue(RegistryHive hive, string path, string valueName, string valueData)
        {
            List<string> rtnKeys = new List<string>();

            RegistryKey? baseKey = OpenBaseKey(hive);
            if (baseKey != null)
            {
                using (RegistryKey? key = baseKey.OpenSubKey(path))
                {
                    if (key == null)
                        return rtnKeys;

                    string[] subKeyNames = key.GetSubKeyNames();

                    foreach (var subKeyName in subKeyNames)
                    {
                        using (RegistryKey? subKey = key.OpenSubKey(subKeyName))
                        {
                            if (subKey == null)
                                continue;
                            object? value = subKey.GetValue(valueName);
                            if (value is string _value)
                            {
                                if (valueData.Equals(_value, StringComparison.OrdinalIgnoreCase))
                                {
                                    rtnKeys.Add(subKeyName);
                                }
                            }
                            else if (value is string[] _valueArray)
                            {
                                // Each matching element adds the name again, so an array holding
                                // valueData twice lists the child twice.
                                foreach (string _arrayValue in _valueArray)
                                {
                                    if (valueData.Equals(_arrayValue, StringComparison.OrdinalIgnoreCase))
                                    {
                                        rtnKeys.Add(subKeyName);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return rtnKeys;
        }
        /// <summary>
        /// Each child is added at most once, on its first string or multi-string value that
        /// matches. The match is unanchored, so "abc" matches "xabcx".
        /// </summary>
        public List<string> GetSubkeyInSearchPathViaPatternMatching(RegistryHive hive, string path, string valuePattern)
        {
            List<string> rtnKeys = new List<string>();
            RegistryKey? baseKey = OpenBaseKey(hive);
            if (baseKey == null)
            {
                return rtnKeys;
            }

            using (RegistryKey? key = baseKey.OpenSubKey(path))
            {
                if (key == null)
                {
                    return rtnKeys;
                }
                string[] subKeyNames = key.GetSubKeyNames();

                foreach (string subKeyName in subKeyNames)
                {
                    try
                    {
                        using (RegistryKey? subKey = key.OpenSubKey(subKeyName))
                        {
                            if (subKey == null)
                                continue;
                            string[]? valueNames = subKey.GetValueNames();
                            foreach (string valueName in valueNames)
                            {
                                // An invalid pattern throws here for every value and is swallowed,
                                // so the result is an empty list rather than an error.
                                try
                                {
                                    object? value = subKey.GetValue(valueName);
                                    if (value is string _value)
                                    {
                                        if (Regex.IsMatch(_value, valuePattern))
                                        {
                                            rtnKeys.Add(subKeyName);
                                            break;
                                        }
                                    }
                                    else if (value is string[] _valueArray)
                                    {
                                        if (_valueArray.Any(_arrayValue => Regex.IsMatch(_arrayValue, valuePattern)))
                                        {
                                            rtnKeys.Add(subKeyName);
                                            break;
                                        }
                                    }
                                }
                                catch
                                {
                                    // Keep quiet.
                                }

                            }
                        }
                    }
                    catch
                    {
                        // Keep quiet.
                    }
                }
            }
            return rtnKeys;
        }
        /// <summary>
        /// Returns "" when the key or value is missing or the data is not a string. Opening the key
        /// needs write access.
        /// </summary>
        public string GetValue(RegistryHive hive, string key, string value)
        {
            RegistryKey baseKey = OpenBaseKey(hive);
            using (RegistryKey subKey = baseKey.OpenSubKey(key, true)!)
            {
                return subKey?.GetValue(value, "") as string ?? "";
            }
        }
        /// <summary>
        /// Returns at most one name, the first child under which the joined path exists. For
        /// example, child "A", pathSuffix @"\Sub\" and folderName "F" probe "A\Sub\F". pathSuffix
        /// must carry its own separators because the parts are joined with no separator.
        /// </summary>
        public List<string> SearchPathForParentValues(RegistryHive hive, string pathPrefix, string pathSuffix, string folderName)
        {
            List<string> parentValue = new List<string>();
            RegistryKey? baseKey = OpenBaseKey(hive);
            using (RegistryKey? key = baseKey.OpenSubKey(pathPrefix))
            {
                if (key == null)
                {
                    return parentValue;
                }

                string[] subKeyNames = key.GetSubKeyNames();

                foreach (string subKeyName in subKeyNames)
                {
                    string targetSubkey = subKeyName + pathSuffix + folderName;
                    using (RegistryKey? subKey = key.OpenSubKey(targetSubkey))
                    {
                        if (subKey != null)
                        {
                            parentValue.Add(subKeyName);
                            break;
                        }
                    }
                }
            }
            return parentValue;
        }
        /// <summary>
        /// Unlike the other overload, this collects every matching child. A child matches when the
        /// REG_SZ at child + pathSuffix contains any entry of valueData, comparing
        /// case-sensitively. An empty valueData returns at once.
        /// </summary>
        public List<string> SearchPathForParentValues(RegistryHive hive, string pathPrefix, string pathSuffix, string valueName, List<string> valueData)
        {
            List<string> parentValue = new List<string>();
            if (valueData.Count == 0)
            {
                return parentValue;
            }

            RegistryKey? baseKey = OpenBaseKey(hive);
            using (RegistryKey? key = baseKey.OpenSubKey(pathPrefix))
            {
                if (key == null)
                {
                    return parentValue;
                }
                string[] subKeyNames = key.GetSubKeyNames();

                foreach (string subKeyName in subKeyNames)
                {
                    string targetSubkey = subKeyName + pathSuffix;
                    using (RegistryKey? subKey = key.OpenSubKey(targetSubkey))
                    {
                        if (subKey == null)
                            continue;
                        string? value = subKey.GetValue(valueName) as string;
                        if (value != null)
                        {
                            foreach (string data in valueData)
                            {
                                if (value.Contains(data))
                                {
                                    parentValue.Add(subKeyName);
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            return parentValue;
        }

    }
}
