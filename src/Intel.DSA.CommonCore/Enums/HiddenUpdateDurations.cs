/*
 * Same numbering as message durations: Month 0, Week 1, Forever 2.
 */
namespace Intel.DSA.CommonCore.Enums {
    public enum HiddenUpdateDurations {
        Month = 0,
        Week,
        Forever
    }
}
