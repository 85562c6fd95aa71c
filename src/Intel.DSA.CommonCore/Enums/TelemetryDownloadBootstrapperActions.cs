/*
 * Bit flags stored in a ulong, one bit per download or launch outcome. Several outcomes combine by
 * OR into one value and can be tested with HasFlag or bit masks.
 */
using System;

namespace Intel.DSA.CommonCore.Enums {
    /// <summary>
    /// Possible actions related to downloading the DSAInstaller, from both DSAInstaller and DSAUninstaller.
    /// </summary>
    [Flags]
    public enum TelemetryDownloadBootstrapperActions : ulong {
        /// <summary>
        /// None is zero, so a value with no bits set holds no recorded action.
        /// </summary>
        None = 0,
        /// <summary>
        /// Values 1 and 32 are unused; every member below is a distinct single bit.
        /// </summary>
        HashMismatch = 2,
        DownloadInstaller = 4,
        RunDownloadedInstaller = 8,
        FailedToGetHash = 16,
        HashMatch = 64,
        FailedToCalcHash = 128,
        NoPreviouslyDownloadedInstaller = 256,
        FailedToGetPreviouslyDownloadedInstallersFileList = 512,
        FailedToGetHashHeader = 1024,
        NoRunningInstallerProcesses = 2048,
        FoundRunningInstallerProcesses = 4096,
        BootstrapperAlreadyRunningTimeout = 8192,
        BootstrapperAlreadyRunningException = 16384,
        MutexAcquired = 32768,
        DownloadBootstrapperMainAsyncException = 65536,
        DownloadBootstrapperMainAsyncTaskAggregateException = 131072,
        DownloadBootstrapperMainAsyncTaskException = 262144,
        DownloadBootstrapperMainNullResult = 524288,
        SendTelemetryAsyncException = 1048576,
        SendTelemetryAsyncTaskAggregateException = 2097152,
        SendTelemetryAsyncTaskException = 4194304,
        FailedToGetHash403 = 8388608,
        FailedToGetHashNetwork = 16777216,
        /// <summary>
        /// The highest bit used is 2^25, far inside the 64 bits a ulong offers.
        /// </summary>
        FailedToGetHashNoInternet = 33554432,
    }
}
