/*
 * Checks RegistryController against values written beforehand under one test key. It covers
 * DoesValueMatch for four value kinds and a missing name, and it covers DeleteValue and DeleteKey.
 */
using Intel.DSA.CommonCore.Controllers.Computer;
using Microsoft.Win32;

namespace DSAInstallerCore.Tests
{
    /// <summary>
    /// Classes in the same xUnit collection run one after another, so tests that share the registry
    /// do not interleave.
    /// </summary>
    [Collection(COLLECTION)]
    public class RegistryControllerTests : WindowsStandInTest
    {
        private const string KEY = @"SOFTWARE\Intel\Driver and Support Assistant\Tests";

        private readonly RegistryController _registry = new RegistryController();

        [Fact]
        public void DoesValueMatch_ComparesStringDWordMultiStringAndBinaryValues()
        {
            Seed(KEY, "String", "on");
            Seed(KEY, "DWord", 3, RegistryValueKind.DWord);
            Seed(KEY, "MultiString", new[] { "a", "b" }, RegistryValueKind.MultiString);
            Seed(KEY, "Binary", new byte[] { 1, 2 }, RegistryValueKind.Binary);

            Assert.True(_registry.DoesValueMatch(RegistryHive.LocalMachine, KEY, "String", RegistryValueKind.String, "on"));
            Assert.False(_registry.DoesValueMatch(RegistryHive.LocalMachine, KEY, "String", RegistryValueKind.String, "off"));
            // Asking for a DWord against a String value gives false, so the kind takes part in the
            // match, not just the data.
            Assert.False(_registry.DoesValueMatch(RegistryHive.LocalMachine, KEY, "String", RegistryValueKind.DWord, 3));
            Assert.True(_registry.DoesValueMatch(RegistryHive.LocalMachine, KEY, "DWord", RegistryValueKind.DWord, 3));
            Assert.False(_registry.DoesValueMatch(RegistryHive.LocalMachine, KEY, "DWord", RegistryValueKind.DWord, 4));
            Assert.True(_registry.DoesValueMatch(RegistryHive.LocalMachine, KEY, "MultiString", RegistryValueKind.MultiString, new[] { "a", "b" }));
            // Multi-string values match only with the same count and the same strings, so a
            // shorter array and a differing element both give false.
            Assert.False(_registry.DoesValueMatch(RegistryHive.LocalMachine, KEY, "MultiString", RegistryValueKind.MultiString, new[] { "a" }));
            Assert.False(_registry.DoesValueMatch(RegistryHive.LocalMachine, KEY, "MultiString", RegistryValueKind.MultiString, new[] { "a", "c" }));
            Assert.True(_registry.DoesValueMatch(RegistryHive.LocalMachine, KEY, "Binary", RegistryValueKind.Binary, new byte[] { 1, 2 }));
            Assert.False(_registry.DoesValueMatch(RegistryHive.LocalMachine, KEY, "Binary", RegistryValueKind.Binary, new byte[] { 1, 3 }));
            // A missing value name gives false rather than an exception.
            Assert.False(_registry.DoesValueMatch(RegistryHive.LocalMachine, KEY, "Missing", RegistryValueKind.String, "on"));
        }

        [Fact]
        public void DeleteValueAndDeleteKey_RemoveWhatTheyName()
        {
            Seed(KEY, "Deleted", "1");
            Seed(KEY, "Kept", "2");

            _registry.DeleteValue(RegistryHive.LocalMachine, KEY, "Deleted");
            // Deleting a value that does not exist is expected to pass without throwing.
            _registry.DeleteValue(RegistryHive.LocalMachine, KEY, "Missing");
            Assert.Equal(new[] { "Kept" }, Hklm.OpenSubKey(KEY).GetValueNames());

            _registry.DeleteKey(RegistryHive.LocalMachine, KEY);
            // DeleteKey removes the key along with its remaining value.
            Assert.False(KeyExists(KEY));
        }
    }
}
