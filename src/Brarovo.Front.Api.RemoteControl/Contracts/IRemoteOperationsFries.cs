/*
 * Two marker interfaces that add no members to IRemoteOperations.
 */
namespace Brarovo.Front.Api.RemoteControl.Contracts
{
    public interface IRemoteOperationsFries : IRemoteOperations
    {
    }

    public interface IRemoteOperationsMiniOrb : IRemoteOperations
    {
    }
}
