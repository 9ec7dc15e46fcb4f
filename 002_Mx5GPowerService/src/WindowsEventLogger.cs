/*
 * Writes entries to one Windows Event Log under a fixed source, log name and event ID, registering
 * the source when an instance is built.
 */
using System.Diagnostics;

namespace Mx5GPowerService
{
    public class WindowsEventLogger
    {
        public string LogName { get; set; }
        public string LogSource { get; set; }
        public int LogID { get; set; }

        public WindowsEventLogger(string logSource, string logName, int logID)
        {
            LogName = logName;
            LogSource = logSource;
            LogID = logID;

            // Creating an event source needs administrative rights; an existing source stays bound
            // to its current log.
            if(!EventLog.SourceExists(LogSource))
            {
                EventLog.CreateEventSource(LogSource, LogName);
            }
        }

        public void WriteToWindowsEvent(string aMessage, EventLogEntryType aType)
        {
            // Each write opens and disposes its own EventLog, and every entry uses the same LogID.
            using (EventLog eventLogger = new EventLog(LogName) { Source = LogSource })
                eventLogger.WriteEntry(aMessage, aType, LogID);
        }

        /// <summary>
        /// This checks and removes the source passed in, not this instance's LogSource.
        /// </summary>
        public void DeleteEventLogger(string logSource)
        {
            if (EventLog.SourceExists(logSource))
            {
                EventLog.DeleteEventSource(logSource);
            }
        }

    }
}
