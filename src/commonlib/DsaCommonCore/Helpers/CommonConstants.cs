/*
 * Shared constants for registry locations, install folders, executable and process names,
 * file-name patterns, per-environment telemetry endpoints and exit codes. It also holds a few
 * values computed once from the running OS when the class is first used. The const members are
 * compiled into the code that uses them, and the static readonly ones are fixed at type
 * initialization.
 */
using System;

namespace Intel.DSA.CommonCore.Helpers
{
    public static class CommonConstants
    {
        public const string IDSA_REGISTRY_KEY = @"Software\Intel\Driver and Support Assistant";
        /// <summary>
        /// Settings subkey path, formed by appending \Settings to IDSA_REGISTRY_KEY.
        /// </summary>
        public static readonly string IDSA_SETTINGS_KEY = IDSA_REGISTRY_KEY + @"\Settings";
        public const string INSTALLATION_ID_REGISTRY_NAME = "InstallationId";

        /// <summary>
        /// On a 64-bit OS this resolves to the 32-bit Program Files folder (ProgramFilesX86); on a
        /// 32-bit OS it resolves to the only Program Files folder.
        /// </summary>
        public static readonly string ProgramFilesDir = System.Environment.GetFolderPath(Environment.Is64BitOperatingSystem ? Environment.SpecialFolder.ProgramFilesX86 : Environment.SpecialFolder.ProgramFiles);

        public const string PRODUCTION_INSTALLATION_TELEMETRY_REQUEST_BASE = @"https://telemetry.example/v2";
        public const string QA_INSTALLATION_TELEMETRY_REQUEST_BASE = @"https://telemetry-qa.example/v2";
        public const string STAGING_INSTALLATION_TELEMETRY_REQUEST_BASE = @"https://telemetry-staging.example/v2";
        public const string DEV_INSTALLATION_TELEMETRY_REQUEST_BASE = @"https://telemetry-dev.example/v2";

        public const string SYSTEM_REPORT_HTML_FILENAME = "Detailed-System-Report.html";

        /// <summary>
        /// This and USER_CANCELLED_CODE both hold 1223, so a caller checking the code alone cannot
        /// tell refused elevation from cancellation.
        /// </summary>
        public const int USER_REFUSED_ELEVATION_CODE = 1223;
        public const int USER_CANCELLED_CODE = 1223;

        /// <summary>
        /// Checks only the major version, so any 10.x reported by Environment.OSVersion counts.
        /// </summary>
        public static readonly bool IsWin10 = Environment.OSVersion.Version.Major == 10;
        /// <summary>
        /// True for versions below 6.2, that is 6.1 and earlier; 6.2 itself is not less, so it
        /// gives false.
        /// </summary>
        public static readonly bool IsWin7OrOlder = Environment.OSVersion.Version < new Version(6, 2);

        public const string IDSA_INSTALLER_PROCESS_NAME = "Intel-Driver-and-Support-Assistant-Installer";
        public const string IDSA_DOWNLOADED_INSTALLER_PROCESS_NAME = "IDSAInstaller";
        public const string IDSA_DOWNLOADED_INSTALLER_FILENAME_PATTERN = "IDSAInstaller*.exe";
        public const string IDSA_UPDATESERVICE_INSTALLER_FILENAME_PATTERN = "IDSAUpdate*.exe";
        /// <summary>
        /// Argument name in the name=value form that InstallationHelpers.GetArgValue and
        /// GetArgValues parse; it may appear more than once.
        /// </summary>
        public const string CALLING_PROCESS_ID_ARGNAME = "callingProcessId";

        /// <summary>
        /// Relative paths with no root; a caller has to join them to a base folder such as
        /// ProgramFilesDir.
        /// </summary>
        public const string DSA_INSTALL_DIR = @"Intel\Driver and Support Assistant";
        public const string DSA_INSTALL_x86_DIR = @"Intel\Driver and Support Assistant\x86";
        public const string DSA_TRAY_EXE_FILENAME = "DSATray.exe";
        public const string DSA_SERVICE_HELPER_EXE_FILENAME = "DSAServiceHelper.exe";
        public const string DSA_ARC_DETECT_EXE_FILENAME = "DSAArcDetect64.exe";
        public const string DSA_SERVICE_NAME = "DSAService";
        public const string DSA_UPDATE_SERVICE_NAME = "DSAUpdateService";
        public const string DSA_TRAY_PROCESS_NAME = "DSATray";
    }
}
