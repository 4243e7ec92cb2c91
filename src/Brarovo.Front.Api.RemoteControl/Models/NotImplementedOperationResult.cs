using System;
using Brarovo.Front.Api.RemoteControl.Contracts;

namespace Brarovo.Front.Api.RemoteControl.Models
{
    /// <summary>
    ///     Результат операции, не поддерживающий выбранную операцию.
    /// </summary>
    public class NotImplementedOperationResult : OperationResult
    {
        /// <summary>
        ///     Создает экземпляр <see cref="NotImplementedOperationResult"/>.
        /// </summary>
        /// <param name="errorMessage">Сообщение об ошибке.</param>
        /// <param name="exception">Исключение, приведшее к ошибке выполнения операции.</param>
        public NotImplementedOperationResult(string errorMessage, Exception exception = null)
            : base(OperationResultStatus.NotImplemented, errorMessage, exception)
        {
        }
    }

    /// <summary>
    ///     Результат операции, не поддерживающий выбранную операцию.
    /// </summary>
    public class NotImplementedOperationResult<TResult> : OperationResult<TResult>
        where TResult : class
    {
        /// <summary>
        ///     Создает экземпляр <see cref="NotImplementedOperationResult"/>>.
        /// </summary>
        /// <param name="errorMessage">Сообщение об ошибке.</param>
        /// <param name="exception">Исключение, приведшее к ошибке выполнения операции.</param>
        public NotImplementedOperationResult(string errorMessage, Exception exception = null)
            : base(OperationResultStatus.NotImplemented, null, errorMessage, exception)
        {
        }
    }
}
