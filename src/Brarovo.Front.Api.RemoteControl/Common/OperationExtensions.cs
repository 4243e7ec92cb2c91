using Newtonsoft.Json;
using Brarovo.Front.Api.RemoteControl.Models;

namespace Brarovo.Front.Api.RemoteControl.Common
{
    /// <summary>
    ///     Предоставляет методы расширения для сериализации и десериализации операций.
    /// </summary>
    public static class OperationExtensions
    {
        #region Serialization

        /// <summary>
        ///     Сериализует объект операции в строку.
        /// </summary>
        /// <typeparam name="TType">Тип объекта сериализации.</typeparam>
        /// <param name="operationRequest">Объект сериализации.</param>
        /// <returns>Сериализованный в строку объект.</returns>
        public static string ToJson<TType>(this TType operationRequest)
        {
            // All ToJson overloads hand the object to JsonConvert.SerializeObject, which
            // serializes by runtime type, so the output is the same whichever overload the
            // compiler picks.
            return JsonConvert.SerializeObject(operationRequest);
        }

        #endregion

        #region Deserialization

        /// <summary>
        ///     Преобразует объект в строку.
        /// </summary>
        /// <param name="operationRequest">Объект сериализации.</param>
        /// <returns>Сериализованный в строку объект.</returns>
        public static string ToJson(this OperationRequest operationRequest)
        {
            // For a value typed as OperationRequest, this non-generic overload is chosen over
            // ToJson<TType>.
            return JsonConvert.SerializeObject(operationRequest);
        }

        /// <summary>
        ///     Десериализует объект операции из строки.
        /// </summary>
        /// <param name="json">Сериализованный в строку объект.</param>
        /// <returns>Десериализованный объект.</returns>
        public static OperationRequest FromJson(this string json)
        {
            // A null, empty or whitespace string returns null instead of throwing, so callers must
            // handle a null request.
            return string.IsNullOrWhiteSpace(json) ? null : JsonConvert.DeserializeObject<OperationRequest>(json);
        }

        /// <summary>
        ///     Преобразует объект в строку.
        /// </summary>
        /// <param name="operationRequest">Объект сериализации.</param>
        /// <returns>Сериализованный в строку объект.</returns>
        public static string ToJson<TRequest>(this OperationRequest<TRequest> operationRequest)
        {
            return JsonConvert.SerializeObject(operationRequest);
        }

        /// <summary>
        ///     Десериализует объект операции из строки.
        /// </summary>
        /// <typeparam name="TType">Тип объекта сериализации.</typeparam>
        /// <param name="json">Сериализованный в строку объект.</param>
        /// <returns>Десериализованный объект.</returns>
        public static TType FromJson<TType>(this string json) where TType : class
        {
            // The class constraint is what allows null to be returned for a null, empty or
            // whitespace string.
            return string.IsNullOrWhiteSpace(json) ? null : JsonConvert.DeserializeObject<TType>(json);
        }

        #endregion
    }
}
