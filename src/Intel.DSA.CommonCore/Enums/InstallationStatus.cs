/*
 * Installation states: Success is 0 and the others follow in order, ending with Unknown at 9.
 */
namespace Intel.DSA.CommonCore.Enums {
    public enum InstallationStatus {
        Success = 0,
        Failed,
        AwaitingReboot,
        Canceled,
        Unstarted,
        Installing,
        ImmediateReboot,
        PendingResult,
        SystemCanceled,
        Unknown,
    }
}
