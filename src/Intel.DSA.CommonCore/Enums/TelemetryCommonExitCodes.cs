namespace Intel.DSA.CommonCore.Enums {
    /// <summary>
    /// Possible bootstrapper exit codes from both DSAInstaller and DSAUninstaller.
    /// </summary>
    public enum TelemetryCommonExitCodes {
        // The operation completed successfully.
        Success = 0,
        // A generic error has occurred.
        GenericError = -1,
        // Unable to start an installer process.
        InstallerProcessStartFalse = -2,
        // Unable to download the installer program from the DSA server.
        FailedInstallerDownload = -3,
        // Unable to execute an installer program that we downloaded.
        FailedRunInstaller = -4,
        // Unable to elevate a process to run installer programs as an elevated process.
        FailedElevate = -5,
        UncaughtException = -6,
        RunningInstallerProcesses = -8,
        ProgramAlreadyRunning = -9,
        IoException = -10,
        TaskCanceledException = -11,
        // Cannot download using HttpClient
        FailedInstallerDownloadWeb = -12,
        // Cannot download access denied
        FailedInstallerDownloadHttp = -13,
        FailedInstallerDownloadNoInternet = -14,
        FailedInstallerDownload403 = -15
    }
}
