namespace Brarovo.Front.Api.IxleMex.Domain.Services
{
    using System;
    using Data.Organization;
    using Contracts;
    using Models;
    using RemoteControl.Common;
    using RemoteControl.Contracts;
    using RemoteControl.Models;

    using System.Threading.Tasks;

    /// <summary>
    /// Сервис для взаимодействия с приложением удаленного управления
    /// </summary>
    public class RemoteOperationsProvider : IRemoteOperationsFries
    {
        /// <summary>
        /// Сервис для взаимодействия с системой
        /// </summary>
        private readonly IOperationService operationService;

        /// <summary>
        /// Логгер плагина
        /// </summary>
        private readonly IFriesLogger logger;

        /// <summary>
        /// Конфигурация плагина для фритюра
        /// </summary>
        private readonly FriesPluginConfig config;

        /// <summary>
        /// модуль, в котором был запущен плагин
        /// </summary>
        private readonly int moduleId;
        
        /// <summary>
        /// Получить статус плагина на терминале
        /// </summary>
        private readonly Func<int, Task<string>> getTerminalStatus;

        /// <summary>
        /// Инициализация сервиса RemoteOperationsProvider
        /// </summary>
        /// <param name="operationService">Сервис для взаимодействия с системой</param>
        /// <param name="config">Конфигурация плагина для фритюра</param>
        /// <param name="logger">Логгер плагина</param>
        /// <param name="moduleId">Модуль, в котором был запущен плагин</param>
        /// <param name="getTerminalStatus">Получить статус плагина на терминале</param>
        public RemoteOperationsProvider(IOperationService operationService, FriesPluginConfig config, IFriesLogger logger, int moduleId, Func<int, Task<string>> getTerminalStatus)
        {
            // All dependencies are stored as given with no null check, so each must be set for the
            // calls below to work.
            this.operationService = operationService;
            this.logger = logger;
            this.moduleId = moduleId;
            this.config = config;
            this.getTerminalStatus = getTerminalStatus;
        }

        /// <summary>
        /// Получить информацию о запущенном плагине на терминале
        /// </summary>
        /// <returns>Информацию о запущенном плагине на терминале</returns>
        public PartialPluginInfo GetTerminalInfo()
        {
            logger.Info("[RemoteOperationsProvider.GetTerminalInfo] Getting terminal info.");
            
            // The host terminal supplies the name and the id, so it must be non-null here; its
            // members are read without a check.
            ITerminal terminal = operationService.GetHostTerminal();
            
            // Enabled state and terminal code come from the plugin config. The mode is always
            // "Fries", and a terminal named X is shown as "Fries on X".
            return new PartialPluginInfo
            {
                IsActive = config.PluginSettings.PluginEnabled,
                ModuleId = moduleId,
                TerminalCode = config.PluginSettings.TerminalCode,
                TerminalMode = "Fries",
                TerminalName = "Fries on " + terminal.Name,
                RegisteredExternalOperation = Utils.GetUniqueOperationName(terminal.Id, PluginType.Fri)
            };
        }

        /// <summary>
        /// Получить статус плагина на терминале
        /// </summary>
        /// <param name="timeout">таймаут выполнения в секундах</param>
        /// <returns>Статус плагина на терминале</returns>
        public async Task<string> GetTerminalLoadingStatusAsync(int timeout)
        {
            logger.Info("[RemoteOperationsProvider.GetTerminalLoadingStatus] Trying to get loading status.");
            // This only forwards to the callback passed in. The timeout is in seconds, and what
            // zero means is up to that callback.
            return await this.getTerminalStatus.Invoke(timeout);
        }
    }
}
