/*
 * Error codes for install history reads; zero is NoError, failures 1–4.
 */
namespace Intel.DSA.CommonCore.Enums {
    public enum GetInstallHistoryErrorCodes {
        NoError = 0,
        InvalidIndex = 1,
        InvalidSize = 2,
        IndexOutOfRange = 3,
        GetFailed = 4,
    }
}
