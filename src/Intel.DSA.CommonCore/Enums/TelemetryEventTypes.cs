namespace Intel.DSA.CommonCore.Enums {
    /// <summary>
    /// Possible event types from both the service, UWP, and desktop app
    /// </summary>
    public enum TelemetryEventTypes {
        None = 0,
        Info,
        Exception
    }
}
