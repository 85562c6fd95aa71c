/*
 * Holds an installer run's exit code, telemetry action, exception details and skip-telemetry flag,
 * and formats them into one slash-separated ResultDetail string.
 */
using Intel.DSA.CommonCore.Enums;
using System;

namespace Intel.DSA.CommonCore.Helpers
{
    public class InstallerBootstrapperResult
    {
        private string _resultDetail;

        public int ExitCode { get; set; }
        /// <summary>
        /// When Exception is set, the getter ignores the stored detail and builds
        /// ExitCode/TypeName[/ExceptionMessage]/codes, e.g. -1/Win32Exception/Access
        /// denied/hresult/5. Otherwise it returns ExitCode/detail, which is 0/ when no detail was
        /// set. The setter only stores the detail.
        /// </summary>
        public string ResultDetail
        {
            get
            {
                if (Exception != null)
                {
                    string exceptionMessageString = !string.IsNullOrEmpty(ExceptionMessage) ? "/" + ExceptionMessage : string.Empty;
                    return $"{ExitCode}/{Exception.GetType().Name}{exceptionMessageString}/{GetErrorCodesInternal()}";
                }

                return $"{ExitCode}/{_resultDetail}";
            }
            set { _resultDetail = value; }
        }

        public TelemetryAction TelemetryAction { get; set; }
        public Exception Exception { get; set; }
        public string ExceptionMessage { get; set; }
        public bool SkipTelemetry { get; set; }

        private string GetErrorCodesInternal()
        {
            if (Exception == null)
            {
                return "-1";
            }

            return InstallationHelpers.GetErrorCodes(Exception);
        }
    }
}
