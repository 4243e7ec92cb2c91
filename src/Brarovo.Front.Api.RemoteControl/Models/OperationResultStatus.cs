/*
 * States an IOperationResult can report, including not-implemented.
 */
namespace Brarovo.Front.Api.RemoteControl.Models
{
    public enum OperationResultStatus
    {
        Success,
        Error,
        NotImplemented
    }
}
