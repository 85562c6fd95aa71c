/*
 * Hide durations numbered implicitly: Month 0 (default), Week 1, Forever 2.
 */
namespace Intel.DSA.CommonCore.Enums {
    public enum HiddenMessageDurations {
        Month = 0,
        Week,
        Forever
    }
}
