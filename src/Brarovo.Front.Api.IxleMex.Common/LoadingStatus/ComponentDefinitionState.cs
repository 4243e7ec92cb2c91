/*
 * Settable implementation of IComponentDefinitionState holding a component's id, an optional
 * Status and its messages; ComponentStatus turns a null Status into the enum default.
 */
using LoadingStatus.Checker;
using LoadingStatus.Helpers.Enums;
using Brarovo.Front.Api.IxleMex.Common.LoadingStatus.Enums;
using Brarovo.Front.Api.IxleMex.Common.LoadingStatus.Interfaces;

namespace Brarovo.Front.Api.IxleMex.Common.LoadingStatus
{
    public class ComponentDefinitionState : IComponentDefinitionState
    {
        public ComponentDefinitionStateId Id { get; set; }
        public Status? Status { get; set; }
        public string[] Messages { get; set; }
    }
}
