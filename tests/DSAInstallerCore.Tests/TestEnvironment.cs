using System;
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
            Environment.SetEnvironmentVariable("https_proxy", "http://127.0.0.1:9");
            Environment.SetEnvironmentVariable("no_proxy", "127.0.0.1,localhost");
        }
    }
}
