/*
 * Read-only view of a plugin terminal's identity, host, mode and flags; only
 * RegisteredExternalOperation can also be set.
 */
using Brarovo.Front.Api.Data.Organization;

namespace Brarovo.Front.Api.RemoteControl.Contracts
{
	public interface IPluginInfo
	{
		ITerminal Host { get; }

		int ModuleId { get; }

        string TerminalName { get; }

        string TerminalCode { get; }

        bool IsActive { get; }

        string TerminalMode { get; }

        string RegisteredExternalOperation { get; set; }

	    bool IsDTRunner { get; }

	    bool CanChangeRole { get; }
	}
}
