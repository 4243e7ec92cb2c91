/*
 * Shared Json.NET settings: metadata properties such as $id are ignored, date-like strings are not
 * parsed on read, and the ISO converter reads times without a zone as UTC.
 */
namespace Brarovo.Front.Api.IxleMex.Domain.Helpers
{
    using System.Globalization;

    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;

    public static class Converter
    {
        public static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            MetadataPropertyHandling = MetadataPropertyHandling.Ignore,
            DateParseHandling = DateParseHandling.None,
            Converters =
            {
                new IsoDateTimeConverter { DateTimeStyles = DateTimeStyles.AssumeUniversal }
            }
        };
    }
}
