using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using NLog;

namespace Brarovo.Common.Config
{
    public static class Config
    {
        /// <summary>Папка Par рядом с программой: настройки экранов лежат в Par/&lt;экран&gt;/.</summary>
        public static string PathToPar { get; } = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Par");
    }
}

namespace Brarovo.Common.Logging
{
    public class Log
    {
        public Log() : this("LightningFront")
        {
        }

        public Log(string name)
        {
            CurrentLogger = LogManager.GetLogger(name);
        }

        public ILogger CurrentLogger { get; }

        public void Info(string message) => CurrentLogger.Info(message);

        public void Error(string message) => CurrentLogger.Error(message);
    }
}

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
