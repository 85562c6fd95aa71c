/*
 * Notification frequencies: Never 0, Immediate 1, Daily 2, Weekly 3.
 */
namespace Intel.DSA.CommonCore.Enums {
    public enum NotificationFrequencyEnum {
        Never = 0,
        Immediate,
        Daily,
        Weekly
    }
}
