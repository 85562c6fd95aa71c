/*
 * Writes telemetry text to the Windows event log under the source "DSAService" as an Information
 * entry, using the numeric value of the telemetry enum as the event ID. Null data is dropped, and
 * any logging exception is swallowed so callers never see a failure.
 */
using Intel.DSA.CommonCore.Interfaces;
using Intel.DSA.CommonCore.Models.Telemetry;
using System.Diagnostics;

namespace Intel.DSA.CommonCore.Controllers.Telemetry
{
    public class DcaTelemetry : ITelemetryWriter
    {
        public void WriteEvent(string eventData, TelemetryEventIds telemetryEventId)
        {
            if (eventData == null)
            {
                return;
            }

            try
            {
                using (EventLog eventLog = new EventLog())
                {
                    eventLog.Source = "DSAService";
                    eventLog.WriteEntry(eventData, EventLogEntryType.Information, (int)telemetryEventId);
                }
            }
            catch { }
        }
    }
}
