using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace DSAInstallerCore.Tests
{
    internal static class TestEnvironment
    {
        /// <summary>
        /// Keeps the telemetry requests on this machine: https goes to a closed local port, loopback goes direct.
        /// </summary>
        [ModuleInitializer]
        internal static void KeepTelemetryOnThisMachine()
        {
            // This runs in a module initializer, so the proxy settings are in place before any
            // test makes a request.
            Environment.SetEnvironmentVariable("https_proxy", "http://127.0.0.1:9");
            Environment.SetEnvironmentVariable("no_proxy", "127.0.0.1,localhost");
        }

        /// <summary>
        /// Writes an executable shell script, standing in for an installer or a bundle's uninstaller.
        /// </summary>
        internal static string WriteScript(string path, string body)
        {
            File.WriteAllText(path, "#!/bin/sh\n" + body + "\n");
            // Without the execute bit, the script cannot be started as a process.
            File.SetUnixFileMode(path, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
            return path;
        }
    }
}
