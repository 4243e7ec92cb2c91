/*
 * Turns a plugin status into display rows: for each component status it reads colour and text from
 * the status value's attribute and the step name from the Description attribute of the component
 * id.
 */
using Brarovo.Front.Api.IxleMex.Common.Models;
using Brarovo.Front.Api.RemoteControl.Contracts;
using System.Collections.Generic;
using System.Linq;

namespace Brarovo.Front.Api.IxleMex.Domain.Models
{
    public class TerminalLoadingStatus : ITerminalLoadingStatus
    {
        public string StepName { get; set; }

        public string StepText { get; set; }

        public string StepColor { get; set; }
        public string[] Message { get; set; }
    }

    public static class TerminalLoadingStatusHelper
    {
        public static List<TerminalLoadingStatus> GetTerminalLoadingStatus(this PluginStatus statuses)
        {
            List<TerminalLoadingStatus> result = new List<TerminalLoadingStatus>();
            // A null status or a null component list yields an empty list.
            if (statuses == null || statuses.ComponentStatuses == null)
            {
                return result;
            }

            foreach(var c in statuses.ComponentStatuses)
            {
                var statusValue = LoadingStatus.Helpers.Enums.Helpers.EnumHelper.GetAttributeOfType<LoadingStatus.Helpers.Enums.Attributes.StatusValueAttribute>(c.Status);
                var stepDescription = LoadingStatus.Helpers.Enums.Helpers.EnumHelper.GetAttributeOfType<System.ComponentModel.DescriptionAttribute>(c.Id);
                // Messages is copied to a new array, or left null when the component has no
                // messages.
                result.Add(new TerminalLoadingStatus() { Message = c.Messages?.ToArray(), StepColor = statusValue.Color, StepName = stepDescription.Description, StepText = statusValue.Text });
            }

            return result;
        }
    }
}
