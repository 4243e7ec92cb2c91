using System;
using Brarovo.Front.Api.RemoteControl.Contracts;

namespace Brarovo.Front.Api.RemoteControl.Models
{
    /// <summary>
    ///     Представляет результат операции.
    /// </summary>
    public class OperationResult : IOperationResult
    {
        /// <summary>
        ///     Создает экземпляр <see cref="OperationResult"/>.
        /// </summary>
        /// <param name="status">Статус выполнения операции.</param>
        /// <param name="errorMessage">Сообщение об ошибке.</param>
        /// <param name="exception">Исключение, приведшее к ошибке выполнения операции.</param>
        protected OperationResult(OperationResultStatus status, string errorMessage, Exception exception = null)
        {
            // Status is fixed at construction, and only subclasses can build a result. The shown
            // success results pass a null ErrorMessage and a null Exception.
            Status = status;
            ErrorMessage = errorMessage;
            Exception = exception;
        }

        /// <inheritdoc />
        public OperationResultStatus Status { get; }

        /// <inheritdoc />
        public string ErrorMessage { get; }

        /// <inheritdoc />
        public Exception Exception { get; }
    }

    /// <summary>
    ///     Представляет результат операции.
    /// </summary>
    public class OperationResult<TResult> : OperationResult, IOperationResult<TResult>
        where TResult : class
    {
        /// <summary>
        ///     Создает экземпляр <see cref="OperationResult"/>.
        /// </summary>
        /// <param name="status">Статус выполнения операции.</param>
        /// <param name="result">Результат выполнения операции.</param>
        /// <param name="errorMessage">Сообщение об ошибке.</param>
        /// <param name="exception">Исключение, приведшее к ошибке выполнения операции.</param>
        protected OperationResult(
            OperationResultStatus status,
            TResult result,
            string errorMessage,
            Exception exception = null) : base(status, errorMessage, exception)
        {
            // Error and not-implemented results always pass null here. Read Result only when
            // Status is Success.
            Result = result;
        }

        /// <inheritdoc />
        public TResult Result { get; }
    }
}
