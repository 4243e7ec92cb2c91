/*
 * Registers the loading-status component definitions for a screen on a checker and links them to
 * each other. A settings definition runs ComponentDefinitionActions.SettingsAction. A connection
 * definition has no action and starts in Waiting. Handlers on the settings definition's Changed
 * event copy its Error and Waiting states to the connection definition. A handler on the
 * connection definition logs its error messages.
 */
using LoadingStatus.Checker;
using NLog;
using Brarovo.Front.Api.IxleMex.Common.Helpers;
using Brarovo.Front.Api.IxleMex.Common.LoadingStatus;
using Brarovo.Front.Api.IxleMex.Common.LoadingStatus.Enums;
using Brarovo.Front.Api.IxleMex.Common.LoadingStatus.Helpers;
using Brarovo.Front.Api.IxleMex.Common.LoadingStatus.Interfaces;
using Brarovo.Common.Config;
using LoadingStatus.Helpers.Enums;
using Fries.Domain.Interfaces;
using Fries.Domain.BussinesLogic.Entities;

namespace Fries.Domain.LoadingStatus
{
    public static class LoadingStatusConfiguration
    {
        /// <summary>
        /// This is an extension method, so it is called as checker.BuildDefinitions(screen, config,
        /// logger). The one event viewer helper it builds is shared by the actions object and the
        /// connection handler.
        /// </summary>
        public static void BuildDefinitions(this IComponentChecker<IComponentDefinitionState> checker, string screen, IConfigs config, ILogger logger)
        {
            // When config, FrontConfig or EventLogging is null, it falls back to "Application" as
            // both source and journal, with debug event logging off.
            var eventViewerHelper = config?.FrontConfig?.EventLogging != null ? new EventViewerHelper(logger, config.FrontConfig.EventLogging.SourceName, config.FrontConfig.EventLogging.JournalName, config.FrontConfig.EventLogging.DebugEventLogging) : new EventViewerHelper(logger, "Application", "Application", false);
            var componentDefinitionActions = new ComponentDefinitionActions(screen, eventViewerHelper, logger);

            var settingsDefinition = new ComponentDefinition<IComponentDefinitionState>(
                new ComponentDefinitionState()
                {
                    Id = ComponentDefinitionStateId.SettingsUI
                },
                componentDefinitionActions.SettingsAction
            );
            checker.AddComponentDefinition(settingsDefinition);

            // Соединение с сервером приложения
            var connectionDefinition = new ComponentDefinition<IComponentDefinitionState>(
                new ComponentDefinitionState()
                {
                    Id = ComponentDefinitionStateId.ConnectionUI,
                    Status = Status.Waiting
                });
            checker.AddComponentDefinition(connectionDefinition);

            // Only Error and Waiting are forwarded. A settings result of Success or Warning leaves
            // the connection definition in its current state.
            settingsDefinition.Changed += (state) =>
            {
                if (state.State.Status == Status.Error)
                {
                    ComponentDefinitionHelper.Error(connectionDefinition, $"Не удается установить соединение с сервером приложения. Необходимо проверить конфигурационные файлы.");
                }
                else if (state.State.Status == Status.Waiting)
                {
                    ComponentDefinitionHelper.Waiting(connectionDefinition);
                }
            };

            connectionDefinition.Changed += (state) =>
            {
                // Error states with null or empty Messages are not logged, because a null Length
                // makes the comparison false.
                if (state.State.Status == Status.Error && state.State.Messages?.Length > 0)
                {
                    logger?.Error(string.Join("\r\n", state.State.Messages));
                    eventViewerHelper?.WriteError(string.Join("\r\n", state.State.Messages));
                }

            };

        }

    }
}
