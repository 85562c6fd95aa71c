/*
 * Event id enum whose only member, AppUninstall, carries 1003.
 */
namespace Intel.DSA.CommonCore.Models.Telemetry
{
    public enum TelemetryEventIds
    {
        AppUninstall = 1003
    }
}
