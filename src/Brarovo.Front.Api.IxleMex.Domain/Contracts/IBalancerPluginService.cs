/*
 * Contract to bump a kitchen order, read the terminal status and set the terminal, the last
 * returning a bool.
 */
using Brarovo.Front.Api.Data.Kitchen;
using Brarovo.Front.Api.IxleMex.Domain.Models;

namespace Brarovo.Front.Api.IxleMex.Domain.Contracts
{
    public interface IBalancerPluginService
    {
        Response Bump(IKitchenOrder order);

        ResponseForTerminal GetTerminalStatus();

        bool SetTerminal();
    }
}
