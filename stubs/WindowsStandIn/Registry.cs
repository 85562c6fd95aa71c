// Stands in for the Windows registry (Microsoft.Win32): HKEY_LOCAL_MACHINE is the folder <root>/HKEY_LOCAL_MACHINE,
// a key is a folder under it, and a key's values are the lines "name TAB kind TAB data" of its file .values.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using WindowsStandIn;

namespace Microsoft.Win32
{
    public enum RegistryHive
    {
        LocalMachine = unchecked((int)0x80000002)
    }

    public enum RegistryView
    {
        Registry64 = 0x0100,
        Registry32 = 0x0200
    }

    public enum RegistryValueKind
    {
        None = -1,
        Unknown = 0,
        String = 1,
        ExpandString = 2,
        Binary = 3,
        DWord = 4,
        MultiString = 7,
        QWord = 11
    }

    public sealed class RegistryKey : IDisposable
    {
        private const string VALUES_FILE = ".values";

        // The key's folder under the stand-in root, its parts separated by '/'.
        private readonly string _path;
        private readonly bool _writable;

        private RegistryKey(string path, bool writable)
        {
            _path = path;
            _writable = writable;
        }

        private string Folder => Path.Combine(StandInRoot.Path, _path);

        /// <summary>
        /// Both views are the same store; LocalMachine is the only hive the project opens.
        /// </summary>
        public static RegistryKey OpenBaseKey(RegistryHive hKey, RegistryView view)
        {
            return new RegistryKey("HKEY_LOCAL_MACHINE", true);
        }

        public RegistryKey? OpenSubKey(string name)
        {
            return OpenSubKey(name, false);
        }

        public RegistryKey? OpenSubKey(string name, bool writable)
        {
            string? path = FindSubKey(name, false);
            return path == null ? null : new RegistryKey(path, writable);
        }

        public RegistryKey CreateSubKey(string subkey)
        {
            CheckWritable();
            return new RegistryKey(FindSubKey(subkey, true)!, true);
        }

        public object? GetValue(string? name)
        {
            return GetValue(name, null);
        }

        public object? GetValue(string? name, object? defaultValue)
        {
            var value = FindValue(ReadValues(), name);
            if (value == null)
            {
                return defaultValue;
            }

            string data = value.Value.Data;
            switch (value.Value.Kind)
            {
                case RegistryValueKind.DWord:
                    return int.Parse(data, CultureInfo.InvariantCulture);
                case RegistryValueKind.QWord:
                    return long.Parse(data, CultureInfo.InvariantCulture);
                case RegistryValueKind.MultiString:
                    return data.Length == 0 ? Array.Empty<string>() : data.Split('\t');
                case RegistryValueKind.Binary:
                case RegistryValueKind.None:
                    return Convert.FromHexString(data);
                // ExpandString data is returned as stored, whereas .NET's GetValue expands
                // %VARIABLE% references in it by default.
                default:
                    return data;
            }
        }

        public RegistryValueKind GetValueKind(string? name)
        {
            var value = FindValue(ReadValues(), name);
            if (value == null)
            {
                throw new IOException("The system cannot find the file specified.");
            }
            return value.Value.Kind;
        }

        public string[] GetValueNames()
        {
            return ReadValues().Select(value => value.Name).ToArray();
        }

        public string[] GetSubKeyNames()
        {
            return Directory.EnumerateDirectories(Folder).Select(Path.GetFileName).ToArray()!;
        }

        public void SetValue(string? name, object value, RegistryValueKind valueKind)
        {
            CheckWritable();
            string data;
            // A value whose type does not suit valueKind fails here with InvalidCastException,
            // FormatException or OverflowException, where .NET throws ArgumentException.
            switch (valueKind)
            {
                case RegistryValueKind.DWord:
                    data = Convert.ToInt32(value, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
                    break;
                case RegistryValueKind.QWord:
                    data = Convert.ToInt64(value, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
                    break;
                case RegistryValueKind.MultiString:
                    data = string.Join('\t', (string[])value);
                    break;
                case RegistryValueKind.Binary:
                case RegistryValueKind.None:
                    data = Convert.ToHexString((byte[])value);
                    break;
                default:
                    data = Convert.ToString(value, CultureInfo.InvariantCulture) ?? "";
                    break;
            }

            var values = ReadValues();
            values.RemoveAll(existing => IsName(existing.Name, name));
            values.Add((name ?? "", valueKind, data));
            WriteValues(values);
        }

        public void DeleteValue(string name)
        {
            DeleteValue(name, true);
        }

        public void DeleteValue(string name, bool throwOnMissingValue)
        {
            CheckWritable();
            var values = ReadValues();
            if (values.RemoveAll(existing => IsName(existing.Name, name)) == 0)
            {
                if (throwOnMissingValue)
                {
                    throw new ArgumentException("No value exists with that name.");
                }
                return;
            }
            WriteValues(values);
        }

        public void DeleteSubKey(string subkey)
        {
            CheckWritable();
            string folder = FolderOf(subkey);
            if (Directory.EnumerateDirectories(folder).Any())
            {
                throw new InvalidOperationException("Registry key has subkeys and recursive removes are not supported by this method.");
            }
            Directory.Delete(folder, true);
        }

        public void DeleteSubKeyTree(string subkey)
        {
            CheckWritable();
            Directory.Delete(FolderOf(subkey), true);
        }

        /// <summary>
        /// Dispose does nothing, so the key stays usable afterwards; .NET throws
        /// ObjectDisposedException on use after Dispose.
        /// </summary>
        public void Dispose()
        {
        }

        public override string ToString()
        {
            return _path.Replace('/', '\\');
        }

        private string FolderOf(string subkey)
        {
            string? path = FindSubKey(subkey, false);
            if (path == null)
            {
                throw new ArgumentException("Cannot delete a subkey tree because the subkey does not exist.");
            }
            return Path.Combine(StandInRoot.Path, path);
        }

        /// <summary>
        /// The path of a subkey, its parts matched case-insensitively; when create is set, the missing parts are made.
        /// </summary>
        private string? FindSubKey(string name, bool create)
        {
            string path = _path;
            foreach (string part in name.Split(new[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string folder = Path.Combine(StandInRoot.Path, path);
                string? child = Directory.Exists(folder)
                    ? Directory.EnumerateDirectories(folder).Select(Path.GetFileName).FirstOrDefault(existing => IsName(existing, part))
                    : null;
                if (child == null)
                {
                    if (!create)
                    {
                        return null;
                    }
                    Directory.CreateDirectory(Path.Combine(folder, part));
                    child = part;
                }
                path = $"{path}/{child}";
            }
            return Directory.Exists(Path.Combine(StandInRoot.Path, path)) ? path : null;
        }

        private List<(string Name, RegistryValueKind Kind, string Data)> ReadValues()
        {
            string file = Path.Combine(Folder, VALUES_FILE);
            if (!File.Exists(file))
            {
                return new List<(string, RegistryValueKind, string)>();
            }
            return File.ReadAllLines(file)
                .Select(line => line.Split('\t', 3))
                .Select(fields => (fields[0], Enum.Parse<RegistryValueKind>(fields[1]), fields.Length > 2 ? fields[2] : ""))
                .ToList();
        }

        private void WriteValues(List<(string Name, RegistryValueKind Kind, string Data)> values)
        {
            File.WriteAllLines(Path.Combine(Folder, VALUES_FILE), values.Select(value => $"{value.Name}\t{value.Kind}\t{value.Data}"));
        }

        private static (string Name, RegistryValueKind Kind, string Data)? FindValue(List<(string Name, RegistryValueKind Kind, string Data)> values, string? name)
        {
            return values.Where(value => IsName(value.Name, name)).Select(value => ((string, RegistryValueKind, string)?)value).FirstOrDefault();
        }

        private static bool IsName(string? name, string? otherName)
        {
            return string.Equals(name ?? "", otherName ?? "", StringComparison.OrdinalIgnoreCase);
        }

        private void CheckWritable()
        {
            if (!_writable)
            {
                throw new UnauthorizedAccessException("Cannot write to the registry key.");
            }
        }
    }
}
