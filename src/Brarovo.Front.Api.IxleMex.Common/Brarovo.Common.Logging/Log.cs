/*
 * Thin wrapper over a named NLog logger offering Info and Error levels; the parameterless
 * constructor uses the logger name LightningFront.
 */
using NLog;

namespace Brarovo.Common.Logging
{
    public class Log
    {
        public Log() : this("LightningFront")
        {
        }

        public Log(string name)
        {
            CurrentLogger = LogManager.GetLogger(name);
        }

        public ILogger CurrentLogger { get; }

        public void Info(string message) => CurrentLogger.Info(message);

        public void Error(string message) => CurrentLogger.Error(message);
    }
}
