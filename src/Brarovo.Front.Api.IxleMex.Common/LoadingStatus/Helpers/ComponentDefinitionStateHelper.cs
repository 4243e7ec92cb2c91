/*
 * Builds a PluginStatus snapshot from component states, wrapping each one in a ComponentStatus in
 * input order. An empty array yields null rather than an empty PluginStatus, and a null array
 * throws at the Length check.
 */
using Brarovo.Front.Api.IxleMex.Common.LoadingStatus.Interfaces;
using Brarovo.Front.Api.IxleMex.Common.Models;
using System.Collections.Generic;

namespace Brarovo.Front.Api.IxleMex.Common.LoadingStatus.Helpers
{
    /// <summary>
    /// Вспомогательный класс для заполнения статуса плагина
    /// </summary>
    public static class ComponentDefinitionStateHelper
    {
        /// <summary>
        /// Метод для заполнения контейнера состояния плагина
        /// </summary>
        public static PluginStatus FillPluginStatus(IComponentDefinitionState[] componentStates)
        {
            PluginStatus result = null;
            // Callers must handle a null result when there are no components.
            if (componentStates.Length > 0)
            {
                result = new PluginStatus();
                List<ComponentStatus> componentStatuses = new List<ComponentStatus>();
                foreach (var compState in componentStates)
                {
                    componentStatuses.Add(FillComponentStatus(compState));
                }
                result.ComponentStatuses = componentStatuses.ToArray();
            }
            return result;
        }

        public static ComponentStatus FillComponentStatus(IComponentDefinitionState componentState)
        {
            // The conversion of each field is left to the ComponentStatus constructor.
            return new ComponentStatus(componentState);
        }
    }
}
