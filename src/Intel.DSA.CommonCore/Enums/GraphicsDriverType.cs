/*
 * Driver variants numbered implicitly: NotApplicable 0, Pro 1, Client 2.
 */
namespace Intel.DSA.CommonCore.Enums {
    public enum GraphicsDriverType {
        NotApplicable = 0,
        Pro,
        Client
    }
}
