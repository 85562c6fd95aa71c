/*
 * Maps the supported file extensions to enum members through Description attributes, and
 * Unsupported is zero, the enum's default value.
 */
using System.ComponentModel;

namespace Intel.DSA.Common.Enums {
    public enum FileExtensionType {
        [Description(".exe")]
        Exe = 1,
        [Description(".zip")]
        Zip = 2,
        [Description(".msi")]
        Msi = 3,
        [Description(".reg")]
        Reg = 4,
        [Description(".drg")]
        Drg = 5,
        Unsupported = 0
    }
}
