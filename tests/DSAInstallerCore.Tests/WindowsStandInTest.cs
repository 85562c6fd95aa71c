/*
 * Gives each test its own temporary root folder, published through the WINDOWS_STANDIN_ROOT
 * environment variable from construction until Dispose. It also supplies helpers to seed and query
 * the 64-bit HKLM view and to create folders and files under that root. The variable is
 * process-wide, so tests running in parallel would overwrite each other's root.
 */
using System;
using System.IO;
using Microsoft.Win32;

namespace DSAInstallerCore.Tests
{
    /// <summary>
    /// A test on the stand-in Windows of stubs/: each test gets a fresh WINDOWS_STANDIN_ROOT, and these tests share
    /// one collection so that they never run in parallel with each other.
    /// </summary>
    public abstract class WindowsStandInTest : IDisposable
    {
        public const string COLLECTION = "Windows stand-in";
        protected const string UNINSTALL_KEY = @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall\";
        protected const string DSA_KEY = @"SOFTWARE\Intel\Driver and Support Assistant";
        protected const string SETTINGS_KEY = DSA_KEY + @"\Settings";
        protected const string SERVICES_KEY = @"SYSTEM\CurrentControlSet\Services\";
        protected const string DSA_UPGRADE_CODE = "{e220b4db-8ae5-49e2-90ea-bf47d7e813d0}";
        protected const string DSA_DISPLAY_NAME = "Intel® Driver & Support Assistant";

        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts in an empty, uniquely
        /// named folder.
        /// </summary>
        protected readonly string Root = Directory.CreateTempSubdirectory("windows-standin-").FullName;

        protected WindowsStandInTest()
        {
            Environment.SetEnvironmentVariable("WINDOWS_STANDIN_ROOT", Root);
        }

        protected static RegistryKey Hklm => RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);

        protected static void Seed(string key, string name, object value, RegistryValueKind kind = RegistryValueKind.String)
        {
            // CreateSubKey opens an existing key or creates it along with any missing parents, so
            // repeated seeding into one key accumulates values.
            using (RegistryKey subKey = Hklm.CreateSubKey(key))
            {
                subKey.SetValue(name, value, kind);
            }
        }

        protected static void SeedKey(string key)
        {
            Hklm.CreateSubKey(key).Dispose();
        }

        protected static bool KeyExists(string key)
        {
            // OpenSubKey returns null for a missing key, and using accepts null, so a missing key
            // gives false without throwing.
            using (RegistryKey subKey = Hklm.OpenSubKey(key))
            {
                return subKey != null;
            }
        }

        protected string NewFolder(string name)
        {
            return Directory.CreateDirectory(Path.Combine(Root, name)).FullName;
        }

        protected static string NewFile(string folder, string relativePath)
        {
            string path = Path.Combine(folder, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // The content is the relative path itself; for example, NewFile(dir, "Data/notes.txt")
            // creates dir/Data and writes "Data/notes.txt".
            File.WriteAllText(path, relativePath);
            return path;
        }

        public void Dispose()
        {
            // The variable is cleared first; the recursive delete then removes everything the test
            // created.
            Environment.SetEnvironmentVariable("WINDOWS_STANDIN_ROOT", null);
            Directory.Delete(Root, true);
        }
    }
}
