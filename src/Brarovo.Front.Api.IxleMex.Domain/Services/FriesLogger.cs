/*
 * Implements IFriesLogger over a named NLog logger with Info, Warn and Error levels. The overload
 * that takes an exception passes it to NLog together with the message, so it is logged alongside.
 */
using System;
using Brarovo.Front.Api.IxleMex.Domain.Contracts;
using NLog;

namespace Brarovo.Front.Api.IxleMex.Domain.Services
{
    public class FriesLogger : IFriesLogger
    {
        private readonly ILogger logger;

        public FriesLogger(string name)
        {
            logger = LogManager.GetLogger(name);
        }

        public void Info(string message) => logger.Info(message);

        public void Warn(string message) => logger.Warn(message);

        public void Error(string message) => logger.Error(message);

        public void Error(string message, Exception exception) => logger.Error(exception, message);
    }
}
