/*
 * Converts exceptions to and from a JSON object that holds the assembly-qualified type name, the
 * message, the stack trace and, when present, the inner exception. A failure raised on a remote
 * terminal can then travel inside an operation response. On reading it is rebuilt as the same type
 * where possible, or as a plain Exception otherwise.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Brarovo.Front.Api.RemoteControl.Models
{
    /// <summary>
    /// Представляет JSON-конвертер объекта типа <see cref="Exception"/>.
    /// </summary>
    public class ExceptionConverter : JsonConverter<Exception>
    {
        /// <inheritdoc />
        public override void WriteJson(JsonWriter writer, Exception value, JsonSerializer serializer)
        {
            if (value == null)
            {
                writer.WriteNull();
                return;
            }

            writer.WriteStartObject();

            writer.WritePropertyName("Type");
            writer.WriteValue(value.GetType().AssemblyQualifiedName);

            writer.WritePropertyName(nameof(value.Message));
            writer.WriteValue(value.Message);

            writer.WritePropertyName(nameof(value.StackTrace));
            writer.WriteValue(value.StackTrace);

            if (value.InnerException != null)
            {
                writer.WritePropertyName(nameof(value.InnerException));
                // Nested inner exceptions are passed back to the serializer, and ReadJson reads
                // them the same way through ToObject.
                serializer.Serialize(writer, value.InnerException, typeof(Exception));
            }

            writer.WriteEndObject();
        }

        /// <inheritdoc />
        public override Exception ReadJson(JsonReader reader, Type objectType, Exception existingValue,
            bool hasExistingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
                return null;

            var jrExc = JObject.Load(reader);
            var typeAsString = jrExc["Type"]?.ToString();
            var message = jrExc[nameof(Exception.Message)]?.ToString();
            var stackTrace = jrExc[nameof(Exception.StackTrace)]?.ToString(); // Не восстанавливается
            var innerException = jrExc[nameof(Exception.InnerException)]?.ToObject<Exception>(serializer);
            
            // Type.GetType with false returns null for a name it cannot resolve, instead of
            // throwing. A missing or empty name goes straight to Exception.
            var type = !string.IsNullOrEmpty(typeAsString) ?
                Type.GetType(typeAsString, false) : 
                typeof(Exception);
            if (type == null || type.IsAbstract || !typeof(Exception).IsAssignableFrom(type))
                type = typeof(Exception);

            Exception result;
            try
            {
                // Activator looks for a public constructor that takes (message) or (message,
                // innerException). A type without one, or whose constructor throws, lands in the
                // catch, which keeps the message and inner exception on a plain Exception.
                result = innerException == null
                    ? (Exception)Activator.CreateInstance(type, message)
                    : (Exception)Activator.CreateInstance(type, message, innerException);
            }
            catch
            {
                result = new Exception(message, innerException);
            }

            return result;
        }
    }
}
