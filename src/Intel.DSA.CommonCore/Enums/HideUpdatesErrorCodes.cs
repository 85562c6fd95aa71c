/*
 * Results for hiding updates, with the same members and values as HideMessagesErrorCodes.
 */
namespace Intel.DSA.CommonCore.Enums {
    public enum HideUpdatesErrorCodes {
        NoError = 0,
        InvalidParameter,
        NoMatchingIdentifiers,
        UnsupportedDuration,
        HideError,
        SetFailed
    }
}
