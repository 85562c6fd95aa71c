/*
 * Filter match modes: Exact 0, the default, or Contains 1.
 */
namespace Intel.DSA.CommonCore.Enums {
    public enum SystemGatherNodeFilterMatch {
        Exact = 0,
        Contains = 1,
    }
}
