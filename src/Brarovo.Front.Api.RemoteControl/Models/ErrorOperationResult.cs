using System;
using Brarovo.Front.Api.RemoteControl.Contracts;

namespace Brarovo.Front.Api.RemoteControl.Models
{
    /// <summary>
    ///     Результат операции с токо ошибкой.
    /// </summary>
    public class ErrorOperationResult : OperationResult
    {
        /// <summary>
        ///     Создает экземпляр <see cref="ErrorOperationResult"/>.
        /// </summary>
        /// <param name="errorMessage">Сообщение об ошибке.</param>
        /// <param name="exception">Исключение, приведшее к ошибке выполнения операции.</param>
        public ErrorOperationResult(string errorMessage, Exception exception = null)
            : base(OperationResultStatus.Error, errorMessage, exception)
        {
        }
    }

    /// <summary>
    ///     Результат операции с токо ошибкой.
    /// </summary>
    public class ErrorOperationResult<TResult> : OperationResult<TResult>
        where TResult : class
    {
        /// <summary>
        ///     Создает экземпляр <see cref="ErrorOperationResult"/>.
        /// </summary>
        /// <param name="errorMessage">Сообщение об ошибке.</param>
        /// <param name="exception">Исключение, приведшее к ошибке выполнения операции.</param>
        public ErrorOperationResult(string errorMessage, Exception exception = null)
            : base(OperationResultStatus.Error, null, errorMessage, exception)
        {
        }
    }
}
