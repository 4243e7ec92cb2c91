using System;
using Newtonsoft.Json;

namespace Brarovo.Front.Api.RemoteControl.Models
{
    /// <summary>
    ///     Представляет запрос на выполнение операции без параметров.
    /// </summary>
    [Serializable]
    public class OperationRequest
    {
        /// <summary>
        ///     Инициализирует экземпляр <see cref="OperationRequest"/>.
        /// </summary>
        /// <param name="operationType">Тип операции.</param>
        public OperationRequest(OperationType operationType)
        {
            // In OperationRequest<TRequest> this property is hidden by a get-only one, and this
            // constructor still sets the base copy.
            OperationType = operationType;
        }

        /// <summary>
        ///     Получает тип выполняемой операции.
        /// </summary>
        [JsonProperty]
        public OperationType OperationType { get; set; }
    }

    /// <summary>
    ///     Представляет запрос на выполнение операции с параметрами.
    /// </summary>
    [Serializable]
    public class OperationRequest<TRequest> : OperationRequest
    {
        /// <summary>
        ///     Инициализирует экземпляр <see cref="OperationRequest{TRequest}"/>.
        /// </summary>
        /// <param name="operationType">Тип операции.</param>
        /// <param name="request">Параметры операции.</param>
        public OperationRequest(OperationType operationType, TRequest request) : base(operationType)
        {
            // Both the hidden base OperationType (set by the base constructor) and this one get
            // the same value, so either one reads the same.
            OperationType = operationType;
            // Request is get-only and is set only here.
            Request = request;
        }

        /// <summary>
        ///     Получает тип выполняемой операции.
        /// </summary>
        public new OperationType OperationType { get; }

        /// <summary>
        ///     Получает параметры операции.
        /// </summary>
        public TRequest Request { get; }
    }
}
