/*
 * Turns telemetry event objects into XML text that can be written as an event log message, then
 * hands that text to an ITelemetryWriter. RecordAppUninstall builds an uninstall event carrying
 * the version string supplied at construction. It converts the event with
 * ConvertTelemetryObjectToEventSafeXml and passes the result, along with the event's ID, to the
 * writer.
 */
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Serialization;
using Intel.DSA.CommonCore.Enums;
using Intel.DSA.CommonCore.Interfaces;
using Intel.DSA.CommonCore.Models.Telemetry;

namespace Intel.DSA.CommonCore.Controllers.Telemetry
{
    public class TelemetryController : ITelemetry
    {
        private readonly ITelemetryWriter _telemetryWriter;
        private string _dsaVersion;
        /// <summary>
        /// Matches a percent sign followed by digits, such as %12, which Windows event messages
        /// treat as insertion markers.
        /// </summary>
        private static readonly Regex _illegalEventDataPattern = new Regex(@"%(?<num>\d+)", RegexOptions.Multiline | RegexOptions.Compiled);

        public TelemetryController(ITelemetryWriter telemetryWriter, string dsaVersion)
        {
            _telemetryWriter = telemetryWriter;
            _dsaVersion = dsaVersion;
        }

        public static string? ConvertTelemetryObjectToEventSafeXml(TelemetryEventBase telemetryObject)
        {
            try
            {
                XmlSerializer serializer = new XmlSerializer(telemetryObject.GetType());
                // Leaving out the XML declaration keeps the message to the serialized element
                // alone.
                XmlWriterSettings settings = new XmlWriterSettings { OmitXmlDeclaration = true };

#pragma warning disable CA2000 // Dispose objects before losing scope
                StringWriter writer = null;
#pragma warning restore CA2000 // Dispose objects before losing scope
                try
                {
                    writer = new StringWriter();
                    using (XmlWriter xmlWriter = XmlWriter.Create(writer, settings))
                    {
                        serializer.Serialize(xmlWriter, telemetryObject);

                        string rawSerializedXmlString = writer.ToString();
                        // In the replacement, $$ emits a literal dollar sign and ${num} the
                        // captured digits, so "%12" becomes "$12".
                        rawSerializedXmlString = _illegalEventDataPattern.Replace(rawSerializedXmlString, @"$$${num}");
                        // Text longer than this limit is not sent at all, and the caller gets
                        // null.
                        if (rawSerializedXmlString.Length > 31839)
                        {
                            return null;
                        }
                        return rawSerializedXmlString;
                    }
                }
                finally
                {
                    writer.Dispose();
                }
            }
            catch
            {
            }
            // Any failure during serialization also ends here with null, so callers must expect
            // null for both oversized and failed events.
            return null;
        }

        public void RecordAppUninstall(string uninstallResult, TelemetryInstallerType source)
        {
            // An empty or whitespace result records nothing.
            if (string.IsNullOrWhiteSpace(uninstallResult))
            {
                return;
            }

            TelemetryEventAppUninstall telemetryEvent = new TelemetryEventAppUninstall(uninstallResult, source, _dsaVersion);
            string telemetryEventSafeXml = ConvertTelemetryObjectToEventSafeXml(telemetryEvent);
            // A null conversion result is passed on unchanged; DcaTelemetry, for one, drops null
            // data.
            _telemetryWriter.WriteEvent(telemetryEventSafeXml, telemetryEvent.EventId);
        }
    }
}
