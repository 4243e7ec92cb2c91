using Brarovo.Front.Api.IxleMex.Common.Attributes;
using System.Collections.Generic;

namespace Brarovo.Front.Api.IxleMex.Common.Models
{
    public class EventLogging
    {
        // Типа Application
        public string JournalName { get; set; }

        // Источник у нас назвается как имя плагина
        public string SourceName { get; set; }

        /// <summary>
        /// Газь для установки доп. сообщений в журнале событий
        /// </summary>
        [IgnoreCheck]
        public bool DebugEventLogging { get; set; }
    }

    public class ExceptionSettings
    {
        /// <summary>
        /// Внешнее исключение. Каждая настройка задает причину из за чего мы будем покзаывать эту ошибку (Method), 
        /// а также какой код мы будем транспортировать из IikoWeb до клиента (Value)
        /// </summary>
        [IgnoreCheck]
        public List<ExternalException> ExternalException { get; set; } = new List<ExternalException>();

        /// <summary>
        /// Внутреннее исключение. Каждая настройка задет причину из за чего мы будем покзаывать эту ошибку (Method), 
        /// а также какой код мы будем транспортировать из IikoWeb до клиента (Value)
        /// </summary>
        [IgnoreCheck]
        public List<InternalException> InternalException { get; set; } = new List<InternalException>();

        /// <summary>
        /// В случае возникновения ошибок мы делаем повторную попытку отправки запроса через N секунд
        /// </summary>

        [IgnoreCheck]
        public int TimeSleepWithException { get; set; } = 60;

        /// <summary>
        /// Максимальное кол-во попыток получить данные
        /// </summary>

        [IgnoreCheck]
        public int MaxRetryGetDataFromIiko { get; set; } = 100;

        /// <summary>
        /// Сообщения для попытки получения данных
        /// </summary>
        [IgnoreCheck]
        public RetryText RetryText { get; set; } = new RetryText();

        /// <summary>
        /// Максимально допустимое время повторного получения интервалов
        /// </summary>
        [IgnoreCheck]
        public int MaxRetryGetActualOrders { get; set; } = 60;

    }

    /// <summary>
    /// Both are plain BaseInfo Name/Value pairs. They are separate types only so the two lists
    /// cannot be mixed.
    /// </summary>
    public class InternalException : BaseInfo { }
    public class ExternalException : BaseInfo { }

    public class RetryText
    {
        public string RetryGetData { get; set; } = string.Empty;
        public string EndAttemptGetData { get; set; } = string.Empty;
    }

    /// <summary>Константы уровней жарки.</summary>
    public class FriesLevel
    {
        /// <summary>Строка, однозначно идентифицирующая уровень жарки.</summary>
        public string Id { get; set; }

        /// <summary>Текст, высвечиваемый в ячейке.</summary>
        public string Name { get; set; }

        /// <summary>Минимальное значение.</summary>
        public int MinVal { get; set; }

        /// <summary>Максимальное значение.</summary>
        public int MaxVal { get; set; }

        /// <summary>Цвет текста.</summary>
        public string TextColor { get; set; }

        /// <summary>Цвет фона.</summary>
        public string BgColor { get; set; }
    }
}
