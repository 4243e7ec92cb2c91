using System;

namespace Brarovo.Front.Api.IxleMex.Domain.Services
{
    /// <summary>
    /// iikoWeb не отвечает (нет соединения, таймаут, неверный ответ).
    /// </summary>
    public class IikoWebApiException : Exception
    {
        /// <summary>
        /// innerException stays null when there is no underlying exception.
        /// </summary>
        public IikoWebApiException(string message, Exception innerException = null) : base(message, innerException)
        {
        }
    }
}
