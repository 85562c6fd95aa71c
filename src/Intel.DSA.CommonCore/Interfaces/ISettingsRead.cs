/*
 * Settings contract with one call returning a SourceEnvironment value.
 */
using Intel.DSA.CommonCore.Enums;

namespace Intel.DSA.CommonCore.Interfaces {
    public interface ISettingsRead {
        SourceEnvironment GetSourceEnvironment();
    }
}
