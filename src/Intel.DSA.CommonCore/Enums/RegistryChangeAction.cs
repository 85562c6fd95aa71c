/*
 * Registry edit actions: AddKey 0, DeleteKey 1, SetValue 2, DeleteValue 3.
 */
namespace Intel.DSA.CommonCore.Enums {
    public enum RegistryChangeAction {
        AddKey = 0,
        DeleteKey,
        SetValue,
        DeleteValue
    }
}
