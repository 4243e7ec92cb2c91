using System;

namespace Brarovo.Front.Api.IxleMex.Domain.Contracts
{
    /// <summary>
    /// Описывает интерфейс для одноименых классов логирования плагина.
    /// </summary>
    public interface IFriesLogger
    {
        void Info(string message);

        void Warn(string message);

        void Error(string message);

        /// <summary>
        /// Overload for passing the caught exception alongside the message text.
        /// </summary>
        void Error(string message, Exception exception);
    }
}
