/*
 * Converts a plugin status from the shared models into the screen's PluginStatus entity, turning
 * each component's id and status enums into display text read from their attributes.
 */
using System.ComponentModel;
using System.Linq;
using Fries.Domain.BussinesLogic.Entities;
using LoadingStatus.Helpers.Enums.Attributes;
using LoadingStatus.Helpers.Enums.Helpers;

namespace Fries.Domain.BussinesLogic.Helpers
{
    /// <summary>
    /// Статусы загрузки для отображения на экране
    /// </summary>
    public static class LoadingSatusDataHelper
    {
        public static PluginStatus FillPluginStatus(Brarovo.Front.Api.IxleMex.Common.Models.PluginStatus pluginStatus)
        {
            var result = new PluginStatus();
            // Null status or a null component list gives an empty, non-null status rather than
            // null.
            if (pluginStatus?.ComponentStatuses == null)
                return result;

            // Name comes from the id's DescriptionAttribute and Text from the status's
            // StatusValueAttribute, one entry per component in the same order.
            result.ComponentStatuses.AddRange(pluginStatus.ComponentStatuses.Select(c => new ComponentStatus
            {
                Name = EnumHelper.GetAttributeOfType<DescriptionAttribute>(c.Id).Description,
                Text = EnumHelper.GetAttributeOfType<StatusValueAttribute>(c.Status).Text,
                Messages = c.Messages
            }));
            return result;
        }
    }
}
