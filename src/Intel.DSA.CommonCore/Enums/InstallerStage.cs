/*
 * Installer stages with explicit values 0 to 7, where Unknown is the zero default.
 */
namespace Intel.DSA.CommonCore.Enums {

    public enum InstallerStage {
        Unknown = 0,
        Closing = 1,
        Error = 2,
        PlanComplete = 3,
        ApplyComplete = 4,
        ExecuteProgress = 5,
        Progress = 6,
        DetectComplete = 7
    }
}
