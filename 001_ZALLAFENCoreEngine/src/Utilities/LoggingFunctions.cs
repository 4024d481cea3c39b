/*
 * Writes one entry to the Windows event log under the given source, entry type and event id.
 */
using System;
using System.Diagnostics;

namespace ZALLAFEN.Core.Engine.Utilities
{
    public class LoggingFunctions
    {
        public static void WriteToEventLog(String message, EventLogEntryType type, String source, int eventId)
        {
            EventLog.WriteEntry(source, message, type, eventId);
        }
    }
}
