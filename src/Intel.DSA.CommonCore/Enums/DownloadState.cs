/*
 * Download states with explicit, non-contiguous values; Unstarted is zero, the enum's default.
 */
namespace Intel.DSA.CommonCore.Enums {
    public enum DownloadState {
        Failed = 1,
        Cancelled = 9,
        Downloaded = 5,
        Downloading = 3,
        OutOfDiskSpace = 13,
        Stopped = 4,
        Timeout = 11,
        Unavailable = 10,
        WriteError = 12,
        Unstarted = 0
    }
}
