/*
 * Wraps an event-log writer so that writing to it never throws to callers. The constructor tries
 * to build the writer for the given source and log name. If that fails, the error goes to the NLog
 * logger and the writer stays null, after which each Write call does nothing. Each write also
 * catches its own exception and reports it to the logger.
 */
using EventLogWritter;
using NLog;
using Brarovo.Front.Api.IxleMex.Common.Interfaces;
using System;

namespace Brarovo.Front.Api.IxleMex.Common.Helpers
{
    public class EventViewerHelper : IEventViewerHelper
    {

        #region Поля
        private readonly ILogger logger;

        private readonly string source;
        private readonly string logName;
        /// <summary>
        /// Null when construction failed; it is readonly, so a failed writer is never rebuilt.
        /// </summary>
        private readonly IEventViewerLogWritter eventWritter = null;
        #endregion Поля

        #region Конструкторы
        public EventViewerHelper(ILogger logger, string source, string logName, bool needSendDebug)
        {
            this.logger = logger;
            this.source = source;
            this.logName = logName;
            // A construction failure is logged rather than thrown, so the helper itself can still
            // be created.
            try
            {
                eventWritter = new EventViewerLogWritter(this.source, this.logName, needSendDebug);
            }
            catch (Exception ex)
            {
                // The logger may be null; the failure is then dropped without any record.
                logger?.Error($"[{nameof(EventViewerHelper)}.ctor] Get error when trying to set eventWritter: {ex}");
            }
        }
        #endregion Конструкторы

        #region Методы
        public void WriteError(string message)
        {
            // A missing writer makes the call a no-op instead of an error.
            if (eventWritter == null) return;
            try
            {
                eventWritter.WriteError(message);
            }
            catch (Exception ex)
            {
                logger?.Error($"[{nameof(EventViewerHelper)}.{nameof(WriteError)}] Get error when trying to write error message: {ex}");
            }
        }

        public void WriteWarning(string message)
        {
            if (eventWritter == null) return;
            try
            {
                eventWritter.WriteWarning(message);
            }
            catch (Exception ex)
            {
                logger?.Error($"[{nameof(EventViewerHelper)}.{nameof(WriteWarning)}] Get error when trying to write warning message: {ex}");
            }
        }

        public void WriteInfo(string message)
        {
            if (eventWritter == null) return;
            try
            {
                eventWritter.WriteInfo(message);
            }
            catch (Exception ex)
            {
                logger?.Error($"[{nameof(EventViewerHelper)}.{nameof(WriteInfo)}] Get error when trying to write warning message: {ex}");
            }
        }
        #endregion Методы
    }
}
