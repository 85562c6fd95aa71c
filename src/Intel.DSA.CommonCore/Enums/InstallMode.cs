/*
 * Install modes numbered implicitly: Default 0, Clean, Express, then Custom.
 */
namespace Intel.DSA.CommonCore.Enums {
    public enum InstallMode {
        Default = 0,
        Clean,
        Express,
        Custom,
    }
}
