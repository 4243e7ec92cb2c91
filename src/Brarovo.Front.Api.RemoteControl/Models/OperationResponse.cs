using System;
using Newtonsoft.Json;

namespace Brarovo.Front.Api.RemoteControl.Models
{
    /// <summary>
    ///     Представляет результат выполнения операции без результирующих параметров.
    /// </summary>
    public class OperationResponse
    {
        /// <summary>
        ///     Создает экземпляр <see cref="OperationResponse"/>.
        /// </summary>
        public OperationResponse()
        {
        }

        /// <summary>
        ///     Создает экземпляр <see cref="OperationResponse"/>.
        /// </summary>
        /// <param name="type">Тип операции.</param>
        public OperationResponse(OperationType type)
        {
            // A response built without an exception has Exception null, which RemoteController
            // reads as success.
            OperationType = type;
        }

        /// <summary>
        ///     Создает экземпляр <see cref="OperationResponse"/>.
        /// </summary>
        /// <param name="operationType">Тип операции.</param>
        /// <param name="exception">Исключение, приведшее к ошибке выполнения операции.</param>
        public OperationResponse(OperationType operationType, Exception exception)
        {
            // A non-null Exception marks the remote operation as failed. ExceptionConverter is
            // what carries it through JSON.
            OperationType = operationType;
            Exception = exception;
        }

        /// <summary>
        ///     Получает тип выполняемой операции.
        /// </summary>
        [JsonProperty]
        public OperationType OperationType { get; set; }

        /// <summary>
        ///     Исключение, приведшее к ошибке выполнения операции.
        /// </summary>
        [JsonProperty]
        [JsonConverter(typeof(ExceptionConverter))]
        public Exception Exception { get; set; }
    }

    /// <summary>
    ///     Представляет результат выполнения операции с результирующими параметрами.
    /// </summary>
    public class OperationResponse<TResult> : OperationResponse
        where TResult : class
    {
        /// <summary>
        ///     Создает экземпляр <see cref="OperationResponse{TResult}"/>.
        /// </summary>
        public OperationResponse()
        {
        }

        /// <summary>
        ///     Создает экземпляр <see cref="OperationResponse{TResult}"/>.
        /// </summary>
        /// <param name="type">Тип операции.</param>
        /// <param name="result">Результат операции.</param>
        public OperationResponse(OperationType type, TResult result) : base(type)
        {
            // Exception stays null here, so this response counts as a success that carries a
            // result.
            Result = result;
        }

        /// <summary>
        ///     Создает экземпляр <see cref="OperationResponse{TResult}"/>.
        /// </summary>
        /// <param name="operationType">Тип операции.</param>
        /// <param name="exception">Исключение, приведшее к ошибке выполнения операции.</param>
        public OperationResponse(OperationType operationType, Exception exception) : base(operationType, exception)
        {
            // A failed response carries no result. Callers look at Exception before they read
            // Result.
            Result = null;
        }

        /// <summary>
        ///     Получает результат выполнения выбранной на удаленной машине операции.
        /// </summary>
        [JsonProperty]
        public TResult Result { get; set; }
    }
}
