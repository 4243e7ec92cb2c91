/*
 * Thin wrappers over Json.NET: plain deserialization, deserialization with the shared
 * Converter.Settings, serialization with optional settings, and indented serialization.
 */
using System;
using Newtonsoft.Json;

namespace Brarovo.Front.Api.IxleMex.Domain.Helpers
{
    public static class SerializeHelper
    {
        public static T Deserialize<T>(string json) where T : class => 
          JsonConvert.DeserializeObject<T>(json);

        /// <summary>
        /// Uses Helpers.Converter.Settings, so ISO times without a zone are read as UTC.
        /// </summary>
        public static T DeserializeWithStandartSettings<T>(string json) where T : class =>
          JsonConvert.DeserializeObject<T>(json, Converter.Settings);

        /// <summary>
        /// With null settings Json.NET falls back to its default settings.
        /// </summary>
        public static string Serialize<T>(T toJsonConvert, JsonSerializerSettings settings = null) where T : class => 
          JsonConvert.SerializeObject(toJsonConvert, settings);

        public static string SerializeWithNewLine<T>(T toJsonConvert) where T : class => 
          JsonConvert.SerializeObject(toJsonConvert, new JsonSerializerSettings
          {
              Formatting = Formatting.Indented
          });
   }
}
