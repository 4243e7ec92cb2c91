// Stand-in for the LightningFront screen shell's interfaces (LightningFront.CommonV2): only what the fries agent uses.
using LightningFront.CommonV2.Communication.Interfaces.Inputs;
using LightningFront.CommonV2.Communication.Interfaces.Window;

namespace LightningFront.CommonV2.Communication.Interfaces.Window
{
    /// <summary>What an agent hands the shell to draw.</summary>
    public interface IWindow
    {
    }

    /// <summary>A modal window over the agent's window.</summary>
    public interface IModalWindow
    {
    }
}

namespace LightningFront.CommonV2.Communication.Interfaces.Inputs
{
    /// <summary>A user's action that the shell hands an agent.</summary>
    public interface IInput
    {
    }
}

namespace LightningFront.CommonV2.Communication.Interfaces
{
    /// <summary>An agent the shell loads: it draws what the agent hands it and sends it the user's inputs.</summary>
    public interface IAgent
    {
        delegate void AgentEventHandler(IWindow window, IModalWindow modal);

        string Id { get; }
        event AgentEventHandler Event;
        void Start();
        void Stop();
        void Send(IInput input);
    }

    /// <summary>The shell's timer service, registered in Splat's locator by the shell that has one.</summary>
    public interface ITimerService
    {
        void StartTimer();
    }
}
