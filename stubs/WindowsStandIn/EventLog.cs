// Stands in for the Windows event log (System.Diagnostics.EventLog): a source is registered under
// HKLM\SYSTEM\CurrentControlSet\Services\EventLog\<log>\<source> of the stand-in registry, and an entry is
// the line "source TAB type TAB eventId TAB message" of <root>/EventLog/<log>.log.
using System;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using WindowsStandIn;

namespace System.Diagnostics
{
    public enum EventLogEntryType
    {
        Information = 4
    }

    public class EventLog : IDisposable
    {
        private const string EVENT_LOG_KEY = @"SYSTEM\CurrentControlSet\Services\EventLog";
        private const string DEFAULT_LOG = "Application";

        public string Source { get; set; } = "";

        public static bool SourceExists(string source)
        {
            return FindLog(source) != null;
        }

        public static void CreateEventSource(string source, string? logName)
        {
            if (SourceExists(source))
            {
                throw new ArgumentException($"Source {source} already exists on the local computer.");
            }
            RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64)
                .CreateSubKey($@"{EVENT_LOG_KEY}\{logName ?? DEFAULT_LOG}\{source}").Dispose();
        }

        public void WriteEntry(string message, EventLogEntryType type, int eventID)
        {
            // As on Windows, a source that is not registered yet is registered under Application.
            string? log = FindLog(Source);
            if (log == null)
            {
                CreateEventSource(Source, null);
                log = DEFAULT_LOG;
            }

            string folder = Path.Combine(StandInRoot.Path, "EventLog");
            Directory.CreateDirectory(folder);
            File.AppendAllText(Path.Combine(folder, log + ".log"), $"{Source}\t{type}\t{eventID}\t{message}\n");
        }

        public void Dispose()
        {
        }

        private static string? FindLog(string source)
        {
            using RegistryKey? logs = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64).OpenSubKey(EVENT_LOG_KEY);
            return logs?.GetSubKeyNames().FirstOrDefault(log => logs.OpenSubKey($@"{log}\{source}") != null);
        }
    }
}
