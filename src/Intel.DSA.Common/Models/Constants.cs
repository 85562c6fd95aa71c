/*
 * Header names for a DSA hash value and a DSA version value.
 */
namespace Intel.DSA.Common.Models {
    public static class Constants {
        public const string DSA_HASH_HEADER = "X-DSA-Hash";
        public const string DSA_VERSION_HEADER = "X-DSA-Version";
    }
}
