/*
 * Assembles the loading-status checkers for the plugin. BuildSettingsChecker returns a checker
 * with one definition, which runs SettingsAction. BuildPluginChecker returns one with three
 * definitions: only the routing definition runs an action, and the other two are created already
 * marked Success. Each build creates its own ComponentDefinitionActions, and with it its own
 * balancer plugin service, from the same arguments.
 */
using Brarovo.Front.Api.Lightning.Domain.Helpers;
using Brarovo.Front.Api.IxleMex.Domain.Contracts;
using Brarovo.Front.Api.IxleMex.Domain.Models;
using LoadingStatus.Checker;
using Brarovo.Front.Api.IxleMex.Common.LoadingStatus;
using Brarovo.Front.Api.IxleMex.Common.LoadingStatus.Enums;
using Brarovo.Front.Api.IxleMex.Common.LoadingStatus.Interfaces;
using Brarovo.Front.Api.IxleMex.Common.Interfaces;
using Brarovo.Front.Api.IxleMex.Common;

namespace Brarovo.Front.Api.IxleMex.LoadingStatus
{
    public static class LoadingStatusConfiguration
    {
        public static IComponentChecker<IComponentDefinitionState> BuildSettingsChecker(FriesPluginConfig settings, IFriesLogger logger, IEventViewerHelper eventViewerHelper, IErrorParser errorParser)
        {
            var checker = new ComponentChecker<IComponentDefinitionState>();

            checker.BuildSettingsDefinition(settings, logger, eventViewerHelper, errorParser);
            return checker;
        }

        public static IComponentChecker<IComponentDefinitionState> BuildPluginChecker(FriesPluginConfig settings, IFriesLogger logger, IEventViewerHelper eventViewerHelper, IErrorParser errorParser)
        {
            var checker = new ComponentChecker<IComponentDefinitionState>();

            checker.BuildDefinitions(settings, logger, eventViewerHelper, errorParser);
            return checker;
        }

        private static void BuildSettingsDefinition(this IComponentChecker<IComponentDefinitionState> checker, FriesPluginConfig settings, IFriesLogger logger, IEventViewerHelper eventViewerHelper, IErrorParser errorParser)
        {
            // settings must be non-null with BalancerSettings set, because the actions constructor
            // reads its balancer module id and code.
            var actions = new ComponentDefinitionActions(settings, logger, eventViewerHelper, errorParser);

            // The state id ties this definition to the settings check, and actions.SettingsAction
            // is the method the checker runs for it.
            var cd = new ComponentDefinition<IComponentDefinitionState>(new ComponentDefinitionState { Id = ComponentDefinitionStateId.SettingsPlugin }, actions.SettingsAction);

            checker.AddComponentDefinition(cd);
        }

		/// <summary>
		/// Definitions are added route first, then the two preset ones.
		/// </summary>
		private static void BuildDefinitions(this IComponentChecker<IComponentDefinitionState> checker, FriesPluginConfig settings, IFriesLogger logger, IEventViewerHelper eventViewerHelper, IErrorParser errorParser)
        {
            var actions = new ComponentDefinitionActions(settings, logger, eventViewerHelper, errorParser);
            
            // RouteServer
            var cd = new ComponentDefinition<IComponentDefinitionState>(new ComponentDefinitionState { Id = ComponentDefinitionStateId.Route }, actions.RouteAction);
            // RouteAction blocks until the terminal answers successfully, so this definition stays
            // Waiting or Error until then.
            checker.AddComponentDefinition(cd);
            
            // HQ
            cd = new ComponentDefinition<IComponentDefinitionState>(new ComponentDefinitionState
            {
                Id = ComponentDefinitionStateId.iikoWeb,
                Status = global::LoadingStatus.Helpers.Enums.Status.Success
            });
            checker.AddComponentDefinition(cd);

            // iiko.Cloud
            cd = new ComponentDefinition<IComponentDefinitionState>(new ComponentDefinitionState
            {
                Id = ComponentDefinitionStateId.Orders,
                Status = global::LoadingStatus.Helpers.Enums.Status.Success
            });
            checker.AddComponentDefinition(cd);
        }


    }
}
