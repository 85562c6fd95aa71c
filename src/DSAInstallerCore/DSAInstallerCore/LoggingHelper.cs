/*
 * Adapts the ILogging interface to HelperMethods.LogMessage. Each Trace overload forwards its
 * message, data and exception to the private Log method, which joins them into a single line. Log
 * puts the type name first and leaves out any part that is null or empty. No state is kept between
 * calls, so the trace methods can be called in any order and from any number of instances.
 */
using Intel.DSA.CommonCore.Interfaces;
using System;
using System.Runtime.CompilerServices;
using System.Text;
using System.Xml;

namespace DSAInstallerCore
{
    public class LoggingHelper : ILogging, IDisposable
    {
        /// <summary>
        /// This is an explicit interface implementation, so IsActive is reachable only through an
        /// ILogging reference. It is fixed at true, so callers that check it before tracing always
        /// go on to trace.
        /// </summary>
        bool ILogging.IsActive => true;

        public LoggingHelper()
        {
        }

        public void Dispose()
        {

        }

        public void Initialize(string logDirectory, string fileName = null, bool sharedLog = false, bool rollingLogs = true)
        {
        }

        public void SaveLogFile(string contents, string fileName)
        {

        }

        public void SaveLogFile(XmlDocument document, string fileName)
        {

        }

        public void SaveLogFileNoBackup(string contents, string fileName)
        {

        }

        public void TraceError(string message, Type type, [CallerMemberName] string callingMemberName = "")
        {
            // Null data and a null exception leave only the type name and the message in the line.
            Log(type, message, null, null);
        }

        public void TraceError(string message, string data, Type type, [CallerMemberName] string callingMemberName = "")
        {
            Log(type, message, data, null);
        }

        public void TraceError(Exception ex, Type type, [CallerMemberName] string callingMemberName = "")
        {
            // With no message, the line is the type name followed by the exception's ToString
            // text. For a thrown exception, that text normally holds its type, message and stack
            // trace.
            Log(type, null, null, ex);
        }

        public void TraceError(Exception ex, string data, Type type, [CallerMemberName] string callingMemberName = "")
        {
            Log(type, null, data, ex);
        }

        public void TraceError(string message, Exception ex, Type type, [CallerMemberName] string callingMemberName = "")
        {
            Log(type, message, null, ex);
        }

        public void TraceError(string message, Exception ex, string data, Type type, [CallerMemberName] string callingMemberName = "")
        {
            Log(type, message, data, ex);
        }

        public void TraceInformation(string message, Type type, [CallerMemberName] string callingMemberName = "")
        {
            Log(type, message, null, null);
        }

        public void TraceInformation(string message, string data, Type type, [CallerMemberName] string callingMemberName = "")
        {
            Log(type, message, data, null);
        }

        public void TraceWarning(string message, Type type, [CallerMemberName] string callingMemberName = "")
        {
            Log(type, message, null, null);
        }

        public void TraceWarning(string message, string data, Type type, [CallerMemberName] string callingMemberName = "")
        {
            Log(type, message, data, null);
        }

        public void TraceWarning(Exception ex, Type type, [CallerMemberName] string callingMemberName = "")
        {
            Log(type, null, null, ex);
        }

        public void TraceWarning(string message, Exception ex, Type type, [CallerMemberName] string callingMemberName = "")
        {
            Log(type, message, null, ex);
        }

        public void TraceWarning(string message, Exception ex, string data, Type type, [CallerMemberName] string callingMemberName = "")
        {
            Log(type, message, data, ex);
        }

        public void WriteErrorToEventLog(string errorMessage, Type type, [CallerMemberName] string callingMemberName = "")
        {

        }

        public void WriteInfoToEventLog(string infoMessage, Type type, [CallerMemberName] string callingMemberName = "")
        {

        }

        public void WriteWarningToEventLog(string warningMessage, Type type, [CallerMemberName] string callingMemberName = "")
        {

        }

        /// <summary>
        /// Builds the line from type, message, data and exception in that order, with one space
        /// before each part that is present. For example, type System.String with message "copy
        /// failed" gives "System.String: copy failed". A null type still yields a leading colon,
        /// because null interpolates as an empty string.
        /// </summary>
        private void Log(Type type, string message = null, string data = null, Exception ex = null)
        {
            // Any exception raised while building or writing the line is swallowed, including one
            // from HelperMethods.LogMessage. A logging failure therefore never reaches the caller,
            // and that line is simply lost.
            try
            {
                var sb = new StringBuilder();
                sb.Append($"{type}:");

                if (!string.IsNullOrEmpty(message))
                {
                    sb.Append($" {message}");
                }

                if (!string.IsNullOrEmpty(data))
                {
                    sb.Append($" {data}");
                }

                if (ex != null)
                {
                    // The exception is formatted with its ToString output rather than just its
                    // Message, so inner exceptions are kept in the line.
                    sb.Append($" {ex}");
                }

                HelperMethods.LogMessage(sb.ToString());
            }
            catch
            {

            }
        }
    }
}
