/*
 * Classifies installer exit codes, restricts the DLL search order, picks a telemetry host by
 * environment and parses name=value arguments. Exit codes are grouped into success,
 * success-or-already-installed and user-cancelled arrays, and the Is...ExitCode methods test
 * membership with Array.IndexOf. The two SetDefaultDllDirectories wrappers return a Win32Exception
 * instead of throwing, so callers decide how to report it. GetErrorCodes formats an exception's
 * codes for strings such as InstallerBootstrapperResult.ResultDetail.
 */
using Intel.DSA.CommonCore.Enums;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;

namespace Intel.DSA.CommonCore.Helpers
{
    public static class InstallationHelpers
    {
        // Custom exit codes for .exe installations
        public const int ERROR_EXIT_CODE = -1;
        /// <summary>
        /// The values -1 and -2 do not collide with any other exit code listed in this class.
        /// </summary>
        public const int TIMEOUT_EXIT_CODE = -2;

        // Known exit codes for .exe installations
        public const int ERROR_SUCCESS_REBOOT_INITIATED = 1641;
        public const int ERROR_SUCCESS_FORCE_REBOOT_INITIATED = 1073807364;
        public const int ERROR_SUCCESS_REBOOT_REQUIRED = 3010;
        public const int DEFERRED_REBOOT_EXIT_CODE = -2147024882;
        public const int ALREADY_INSTALLED_EXIT_CODE = 1638;
        public const int UNSUPPORTED_PLATFORM_EXIT_CODE = 1633;
        public const int TEMP_ISSUE_EXIT_CODE = 1632; // Failed to install temp dependency
        public const int LANGUAGE_UNSUPPORTED_EXIT_CODE = 1623;
        public const int INSTALLER_ALREADY_RUNNING_EXIT_CODE = 1618;
        public const int USER_CANCELLED_INSTALL_EXIT_CODE = 1602;
        public const int USER_DECLINED_INSTALL_EXIT_CODE = 1259;
        public const int USER_CANCELLED_OPERATION_EXIT_CODE = 1223;
        public const int USER_CANCELLED_INSTALL_REQUEST_EXIT_CODE = 15608; // Install request failed - user cancelled
        public const int INSTALL_SHIELD_USER_CANCELLED_EXIT_CODE = -2147213312;
        /// <summary>
        /// This value is int.MinValue.
        /// </summary>
        public const int UAC_DECLINED_INSTALL_EXIT_CODE = -2147483648; // User declined cmd elevation
        public const int SUCCESS_EXIT_CODE = 0;
        /// <summary>
        /// Used by IsInstallerSuccessExitCode. A deferred reboot and both reboot codes count as
        /// success, but ALREADY_INSTALLED_EXIT_CODE does not.
        /// </summary>
        public static readonly int[] SuccessExitCodes = {
            SUCCESS_EXIT_CODE,
            ERROR_SUCCESS_REBOOT_INITIATED,
            ERROR_SUCCESS_FORCE_REBOOT_INITIATED,
            ERROR_SUCCESS_REBOOT_REQUIRED,
            DEFERRED_REBOOT_EXIT_CODE
        };

        /// <summary>
        /// Same members as SuccessExitCodes plus ALREADY_INSTALLED_EXIT_CODE, so an edit to one
        /// array usually belongs in the other too.
        /// </summary>
        public static readonly int[] SuccessExitCodesWithAlreadyInstalled = {
            SUCCESS_EXIT_CODE,
            ERROR_SUCCESS_REBOOT_INITIATED,
            ERROR_SUCCESS_FORCE_REBOOT_INITIATED,
            ERROR_SUCCESS_REBOOT_REQUIRED,
            DEFERRED_REBOOT_EXIT_CODE,
            ALREADY_INSTALLED_EXIT_CODE
        };

        /// <summary>
        /// These six codes count as user cancellation, including 1223, which CommonConstants also
        /// defines.
        /// </summary>
        public static readonly int[] UserCanceledExitCodes = {
            USER_CANCELLED_INSTALL_EXIT_CODE,
            USER_DECLINED_INSTALL_EXIT_CODE,
            USER_CANCELLED_OPERATION_EXIT_CODE,
            USER_CANCELLED_INSTALL_REQUEST_EXIT_CODE,
            INSTALL_SHIELD_USER_CANCELLED_EXIT_CODE,
            UAC_DECLINED_INSTALL_EXIT_CODE
        };

        /// <summary>
        /// Flag values passed to SetDefaultDllDirectories; combined they equal 0x1800.
        /// </summary>
        private const int LOAD_LIBRARY_SEARCH_SYSTEM32 = 0x00000800;
        private const int LOAD_LIBRARY_SEARCH_DEFAULT_DIRS = 0x00001000;

        /// <summary>
        /// SetLastError = true preserves the Win32 error code, so a parameterless Win32Exception
        /// created right after a false return picks it up.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool SetDefaultDllDirectories(int directoryFlags);

        /// <summary>
        /// Linear search over five entries: 3010 returns true, 1638 returns false.
        /// </summary>
        public static bool IsInstallerSuccessExitCode(int exitCode)
        {
            return Array.IndexOf(SuccessExitCodes, exitCode) != -1;
        }

        /// <summary>
        /// Same as IsInstallerSuccessExitCode, except that 1638 also returns true.
        /// </summary>
        public static bool IsInstallerSuccessWithAlreadyInstalledExitCode(int exitCode)
        {
            return Array.IndexOf(SuccessExitCodesWithAlreadyInstalled, exitCode) != -1;
        }

        public static bool IsInstallerCanceledExitCode(int exitCode)
        {
            return Array.IndexOf(UserCanceledExitCodes, exitCode) != -1;
        }

        public static bool IsDiskFullExitCode(int exitCode)
        {
            // The constant 0x80070070 exceeds int.MaxValue, so it needs the unchecked cast to
            // become the negative int that exit codes arrive as.
            return exitCode == 1307 ||
                   exitCode == unchecked((int)0x80070070); // HRESULT of ERROR_DISK_FULL
        }

        /// <summary>
        /// Calls the PInvoke method SetDefaultDllDirectories to use safe directories when loading dlls/resources.
        /// </summary>
        /// <remarks>
        /// More information on how to prevent DLL Hijacking - https://portal.microsoft.com/en-us/defender/vulnerabilities/?name=DLL%20Hijacking#exposed-machines
        /// </remarks>
        /// <returns>A <see cref="Win32Exception"/> if there was an error calling the function. Returns <see langword="null"/> if the function completed successfully</returns>
        public static Win32Exception SetDefaultDllDirectoriesToSystem32Search()
        {
            Win32Exception ex = null;

            if (!SetDefaultDllDirectories(LOAD_LIBRARY_SEARCH_SYSTEM32))
            {
                // Created immediately after the failed call so it captures that call's last error
                // before another native call can overwrite it.
                ex = new Win32Exception();
            }

            return ex;
        }

        public static Win32Exception SetDefaultDllDirectoriesToNonPathSearch()
        {
            Win32Exception ex = null;

            // Adds LOAD_LIBRARY_SEARCH_DEFAULT_DIRS to the System32 flag, widening the search to
            // that flag's directories; directories on PATH are still not searched.
            if (!SetDefaultDllDirectories(LOAD_LIBRARY_SEARCH_SYSTEM32 | LOAD_LIBRARY_SEARCH_DEFAULT_DIRS))
            {
                ex = new Win32Exception();
            }

            return ex;
        }
		
		/// <summary>
		/// Starts from the production host and changes it only for Dev, Qa and Staging; any other
		/// enum value, including undefined ones, gets the production host.
		/// </summary>
		public static string GetCloudHostname(SourceEnvironment env)
        {
            // default to production
            string hostname = "telemetry.example";

            switch (env)
            {
                case SourceEnvironment.Dev:
                    hostname = "telemetry-dev.example";
                    break;
                case SourceEnvironment.Qa:
                    hostname = "telemetry-qa.example";
                    break;
                case SourceEnvironment.Staging:
                    hostname = "telemetry-staging.example";
                    break;
            }

            return hostname;
        }

		public static string GetArgValue(string argName, string[] args)
        {
            // Matches the name followed by '=' ignoring case and takes only the first match. For
            // example, callingProcessId with the argument CALLINGPROCESSID=42 yields 42. A null
            // array or a null element throws.
            var argValue = args.FirstOrDefault(x => x.StartsWith(argName + "=", StringComparison.OrdinalIgnoreCase));
            // No match returns null. A bare name= is not empty, so it returns an empty string
            // rather than null.
            if (String.IsNullOrEmpty(argValue))
            {
                return null;
            }

            return argValue.Substring(argName.Length + 1);
        }

        // one arg can be specified multiple times e.g. for callingProcessId
        public static List<string> GetArgValues(string argName, string[] args)
        {
            // Keeps every match in argument order, so a repeated argument contributes each of its
            // values.
            var argValues = args.Where(x => x.StartsWith(argName + "=", StringComparison.OrdinalIgnoreCase)).ToList();
            if (argValues.Count == 0)
            {
                return new List<string>();
            }

            var values = new List<string>();
            foreach (var arg in argValues)
            {
                values.Add(arg.Substring(argName.Length + 1));
            }

            return values;
        }

        public static List<string> GetCommandLineValues(string argName, string commandLine)
        {
            try
            {
                // Splits on single spaces only, so a value containing spaces is cut at the first
                // space. For example, setup callingProcessId=12 callingProcessId=34 yields 12 and
                // 34.
                return GetArgValues(argName, commandLine.Split(' '));
            }
            catch
            {
                // Any exception, such as a null commandLine, yields an empty list instead of
                // propagating.
                return new List<string>();
            }
        }

        public static string GetErrorCodes(Exception ex)
        {
            // Always starts with the decimal HResult. A Win32Exception adds /NativeErrorCode and a
            // WebException adds /Status by enum name, e.g. hresult/5 or hresult/Timeout. A null
            // exception throws.
            string errorCodes = ex.HResult.ToString();
            if (ex is Win32Exception winEx)
            {
                errorCodes += $"/{winEx.NativeErrorCode}";
            }
            else if (ex is WebException webEx)
            {
                errorCodes += $"/{webEx.Status}";
            }

            return errorCodes;
        }
    }
}
