/*
 * Writes messages to the Windows event log under a fixed source. The constructor registers that
 * source under the given log if it does not exist yet. Errors and warnings are always written;
 * informational entries are written only when needSendDebug is true.
 */
using System.Diagnostics;

namespace EventLogWritter
{
    public interface IEventViewerLogWritter
    {
        void WriteError(string message);
        void WriteWarning(string message);
        void WriteInfo(string message);
    }

    /// <summary>
    /// Запись в журнал событий Windows. Где журнала нет, конструктор бросает исключение.
    /// </summary>
    public class EventViewerLogWritter : IEventViewerLogWritter
    {
        private readonly string source;
        private readonly bool needSendDebug;

        public EventViewerLogWritter(string source, string logName, bool needSendDebug)
        {
            this.source = source;
            this.needSendDebug = needSendDebug;
#pragma warning disable CA1416
            // CreateEventSource fails for a source that is already registered, hence the check.
            // These calls are Windows-only, which is what the CA1416 suppression covers.
            if (!EventLog.SourceExists(source))
                EventLog.CreateEventSource(source, logName);
#pragma warning restore CA1416
        }

        public void WriteError(string message) => Write(message, EventLogEntryType.Error);

        public void WriteWarning(string message) => Write(message, EventLogEntryType.Warning);

        public void WriteInfo(string message)
        {
            if (needSendDebug)
                Write(message, EventLogEntryType.Information);
        }

#pragma warning disable CA1416
        private void Write(string message, EventLogEntryType type) => EventLog.WriteEntry(source, message, type);
#pragma warning restore CA1416
    }
}
