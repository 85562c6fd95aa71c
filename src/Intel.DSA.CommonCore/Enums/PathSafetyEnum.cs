/*
 * Outcomes of a path check: two safe results, the link and type mismatches, and Exception. Values
 * skip 2 and 6.
 */
namespace Intel.DSA.CommonCore.Enums {
    public enum PathSafetyEnum {
        SafeDirectory = 1,
        DirectoryReparsePoint = 3,
        DirectoryIsFile = 4,
        SafeFile = 5,
        FileHardLink = 7,
        FileReparsePoint = 8,
        FileIsDirectory = 9,
        Exception = 10
    }
}
