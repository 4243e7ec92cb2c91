/*
 * Logger contract for the screen agent: info and error text plus the underlying NLog logger.
 */
using NLog;

namespace Fries.Domain.Logging.Interfaces
{
    /// <summary>
    /// Логгер агента экрана
    /// </summary>
    public interface IBussinesFriesLog
    {
        ILogger CurrentLogger { get; }
        void Info(string message);
        void Error(string message);
    }
}
