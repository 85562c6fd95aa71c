/*
 * Install categories numbered implicitly from Driver 0 through Reg 4.
 */
namespace Intel.DSA.CommonCore.Enums {
    public enum InstallKind {
        Driver = 0,
        Software,
        Bios,
        Firmware,
        Reg,
    }
}
