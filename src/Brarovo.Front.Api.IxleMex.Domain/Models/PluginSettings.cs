namespace Brarovo.Front.Api.IxleMex.Domain.Models
{
    using Common.Attributes;

    /// <summary>
    /// Настройки плагина системы мобильного ресторана
    /// </summary>
    public class PluginSettings
    {
        /// <summary>
        /// Код терминала
        /// </summary>
        public string TerminalCode { get; set; } = "";

        /// <summary>
        /// Работа с агентом
        /// </summary>
        public bool AgentEnabled { get; set; }

        /// <summary>
        /// Работа с агентом по умолчанию
        /// </summary>
        private const bool DefaultAgentEnabled = false;

        /// <summary>
        /// Включен ли плагин
        /// </summary>
        public bool PluginEnabled { get; set; } = true;

        /// <summary>
        /// Время получения прошлых заказов, минут
        /// </summary>
        public int GetPastOrdersTimer { get; set; } = 10;

        /// <summary>
        /// Время ожидания запуска инфраструктуры
        /// </summary>
        public int IikoInfraWaitTime { get; set; } = 30;

        /// <summary>
        /// Таймаут, после которого будет считаться, что соединение сломалось и терминал потерял доступ к БД
        /// </summary>
        public int PluginRoutingHealthChecksTimeout { get; set; } = 60;

        /// <summary>
        /// Имя файла базы данных плагина
        /// </summary>
        public string StorageDbName { get; set; }
        /// <summary>
        /// Адрес iikoWeb (схема, хост и порт), например http://127.0.0.1:8085
        /// </summary>
        public string IikoWebAddress { get; set; } = string.Empty;

        /// <summary>
        /// Отладочный признак ошибки старых заказов
        /// </summary>
        [IgnoreCheck]
        public bool DebugOldOrdersError { get; set; }

        /// <summary>
        /// Отладочный номер ошибки старых заказов
        /// </summary>
        [IgnoreCheck]
        public int DebugOldOrdersErrorNumber { get; set; }
    }
}
