/*
 * One terminal loading step, given by name, text, color and message lines.
 */
namespace Brarovo.Front.Api.RemoteControl.Contracts
{
    public interface ITerminalLoadingStatus
    {
        string StepName { get; }

        string StepText { get; }

        string StepColor { get; }

        string[] Message { get; }
    }
}
