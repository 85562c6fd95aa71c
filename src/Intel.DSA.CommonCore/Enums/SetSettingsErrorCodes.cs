/*
 * Settings write result codes; NoError is 0, failures run 1–4.
 */
namespace Intel.DSA.CommonCore.Enums {
    public enum SetSettingsErrorCodes {
        NoError = 0,
        InvalidName = 1,
        InvalidType = 2,
        NoFlag = 3,
        SetFailed = 4,
    }
}
