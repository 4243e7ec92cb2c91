using Brarovo.Front.Api.IxleMex.Common.Models;
using Fries.Domain.Interfaces;

namespace Brarovo.Front.Api.IxleMex.Common.Models.Settings.BaseSettings
{
    /// <summary>
    /// Root of the screen settings. Server and FrontSettings default to empty objects. EventLogging
    /// stays null when absent, and LightningBussinesLogic then logs to the Application journal.
    /// </summary>
    public class FrontConfig : IFrontConfig
    {
        /// <summary>
        /// Имя файла настроек экрана
        /// </summary>
        public const string DefaultSettingsFile = "SettingsFries.xml";

        /// <summary>
        /// Сервер приложения (плагин фри)
        /// </summary>
        public Server Server { get; set; } = new Server();

        /// <summary>
        /// Настройки экрана
        /// </summary>
        public FrontSettings FrontSettings { get; set; } = new FrontSettings();

        /// <summary>
        /// Параметры логирования сообщений
        /// </summary>
        public EventLogging EventLogging { get; set; }
    }

    /// <summary>
    /// Server addresses are kept as octet strings. The main and second servers share FirstIpOctet
    /// and differ only in the last octet.
    /// </summary>
    public class Server
    {
        /// <summary>
        /// Первый октет ip-адреса сети, в которой работают серверы
        /// </summary>
        public string FirstIpOctet { get; set; }

        /// <summary>
        /// Последний октет основного сервера
        /// </summary>
        public string MainServerLastIpOctet { get; set; }

        /// <summary>
        /// Последний октет резервного сервера
        /// </summary>
        public string SecondServerLastIpOctet { get; set; }

        /// <summary>
        /// Номер TCP порта плагина
        /// </summary>
        public int TcpPortNumber { get; set; }

        /// <summary>
        /// Время ожидания соединения, с
        /// </summary>
        public int ConnectionTimeout { get; set; }

        /// <summary>
        /// Количество попыток соединения (0 - без ограничения)
        /// </summary>
        public int ConnectionAttempts { get; set; }
    }

    /// <summary>
    /// LightningBussinesLogic multiplies this value by 1000. For example, 30 gives a 30000 ms wait
    /// before the connection check is marked as failed.
    /// </summary>
    public class FrontSettings
    {
        /// <summary>
        /// Максимальное время ожидания связи с плагином при загрузке, с
        /// </summary>
        public int MaximalPluginNotAvaialableTime { get; set; }
    }
}
