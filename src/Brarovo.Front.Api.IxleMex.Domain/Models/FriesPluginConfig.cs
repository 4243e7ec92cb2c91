namespace Brarovo.Front.Api.IxleMex.Domain.Models
{
    using Common.Attributes;
    using Common.Models;
    using System.Collections.Generic;
    using System.IO;
    using System.Reflection;

    /// <summary>
    /// Конфигурационный файл плагина 
    /// </summary>
    public class FriesPluginConfig
    {
        /// <summary>
        /// Имя конфигурационного файла XML плагина 
        /// </summary>
        [IgnoreCheck]
        public static readonly string PluginConfigFileName = "SettingsFRI.xml";

        /// <summary>
        /// Абсолютный путь к файлу конфигурации
        /// </summary>
        [IgnoreCheck]
        public static readonly string PluginConfigFilePath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Par", PluginConfigFileName);

        /// <summary>
        /// Путь к текущей директории расположения dll плагина
        /// </summary>
        [IgnoreCheck]
        private static readonly string assemblyFullPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

        /// <summary>
        /// Путь к файлу базы данных
        /// </summary>
        [IgnoreCheck]
        public string FriesDbAbsolutePath
        {
            // The path is recomputed on every read, so changing AgentEnabled or StorageDbName
            // takes effect on the next access.
            get { return GetPathToDb(PluginSettings.StorageDbName);}
        }

        /// <summary>
        /// Получить путь к файлу базы данных
        /// </summary>
        /// <param name="relativePath">Относительный путь к файлу</param>
        /// <returns>
        /// Абсолютный путь к файлу
        /// </returns>
        private string GetPathToDb(string relativePath)
        {
            // Agent mode keeps the database in the current user's application data folder.
            // Otherwise it lives beside the plugin dll.
            bool agentEnabled = PluginSettings.AgentEnabled;
            // For example, StorageDbName "fries.db" resolves to "<ApplicationData>\Fries\fries.db"
            // when the agent is enabled, or to "<dll folder>\fries.db" when it is not.
            // Path.Combine returns a rooted relativePath unchanged, so an absolute StorageDbName
            // bypasses both folders.
            return agentEnabled ? Path.Combine(Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), @"Fries"), relativePath) : Path.Combine(assemblyFullPath, relativePath);
        }

        /// <summary>
        /// Настройки плагина системы мобильного ресторана
        /// </summary>
        public PluginSettings PluginSettings { get; set; } = new PluginSettings();

        /// <summary>
        /// Настройки взаимодействия
        /// </summary>
        public PluginInteraction PluginInteraction { get; set; } = new PluginInteraction();

        /// <summary>
        /// Настройки фритюра
        /// </summary>
        public Fri Fri { get; set; } = new Fri();

        /// <summary>
        /// Настройки балансировщика
        /// </summary>
        public BalancerSettings BalancerSettings { get; set; } = new BalancerSettings();

        /// <summary>
        /// Настройки переключения и отображения блюд
        /// </summary>
        public SwitchMenu SwitchMenu { get; set; } = new SwitchMenu();

        /// <summary>
        /// Настройки фритюра
        /// </summary>
        public FriSettings FriSettings { get; set; } = new FriSettings();

        /// <summary>
        /// Параметры логирования сообщений
        /// </summary>
        public EventLogging EventLogging { get; set; }

        /// <summary>
        /// Настройки исключения
        /// </summary>
        public ExceptionSettings ExceptionSettings { get; set; } = new ExceptionSettings();

        /// <summary>
        /// Статьи, которые не отображать
        /// </summary>
        public List<NotShownArticles> NotShownArticles { get; set; } = new List<NotShownArticles>();

        /// <summary>
        /// Значение фейдера по умолчанию
        /// </summary>
        [IgnoreCheck]
        public decimal DefaultFader { get; } = 1.0m;

        /// <summary>
        /// Шаг фейдера
        /// </summary>
        [IgnoreCheck]
        public decimal FaderStep { get; } = 0.1m;

        /// <summary>
        /// Минимальное значение фейдера
        /// </summary>
        [IgnoreCheck]
        public decimal MinFader { get; } = 0.5m;

        /// <summary>
        /// Максимальное значение фейдера
        /// </summary>
        [IgnoreCheck]
        public decimal MaxFader { get; } = 2.0m;

        /// <summary>
        /// Настройки нумерации заказов
        /// </summary>
        public NumberCount NumberCount { get; set; } = new NumberCount();

        /// <summary>
        /// Настройки заказов
        /// </summary>
        public OrderSettings OrderSettings { get; set; } = new OrderSettings();
    }
}
