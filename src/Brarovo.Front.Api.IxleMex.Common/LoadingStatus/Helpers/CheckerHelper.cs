/*
 * Extension on a component checker that returns the first definition whose state Id equals the
 * given id; First throws InvalidOperationException when no definition matches.
 */
using LoadingStatus.Checker;
using Brarovo.Front.Api.IxleMex.Common.LoadingStatus.Enums;
using Brarovo.Front.Api.IxleMex.Common.LoadingStatus.Interfaces;
using System.Linq;

namespace Brarovo.Front.Api.IxleMex.Common.LoadingStatus.Helpers
{
    public static class CheckerHelper
    {
        public static IComponentDefinition<IComponentDefinitionState> GetComponentDefinitionByStateId(this IComponentChecker<IComponentDefinitionState> checker, ComponentDefinitionStateId id)
            => checker.GetComponentDefinitions().Where(d => d.State.Id == id).First();
    }
}
