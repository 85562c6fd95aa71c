/*
 * Results for hiding messages; NoError is 0 and the rest count up from 1.
 */
namespace Intel.DSA.CommonCore.Enums {
    public enum HideMessagesErrorCodes {
        NoError = 0,
        InvalidParameter,
        NoMatchingIdentifiers,
        UnsupportedDuration,
        HideError,
        SetFailed
    }
}
