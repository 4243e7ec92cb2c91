/*
 * Converts objects to and from XML text with XmlSerializer. Serializing lets any exception escape
 * to the caller. Deserializing turns any failure into null, so callers test the result for null
 * instead of catching.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace Brarovo.Common.Helpers
{
    public static class XmlSerializerHelper
    {
        public static string Serialize<T>(T data)
        {
            var serializer = new XmlSerializer(typeof(T));
            using (var writer = new StringWriter())
            {
                serializer.Serialize(writer, data);
                return writer.ToString();
            }
        }

        /// <summary>Объект из XML; null, если XML не читается.</summary>
        public static T Deserialize<T>(string xml) where T : class
        {
            try
            {
                // DTD processing is prohibited and no resolver is set, so the reader neither acts
                // on a document type declaration nor fetches external resources while parsing.
                using (var reader = XmlReader.Create(new StringReader(xml), new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
                    return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
