/*
 * Each remote operation here only logs the request with the terminal code and module id and does
 * nothing else. The loading status request returns an empty JSON array at once.
 */
using System.Threading.Tasks;

namespace Brarovo.Front.Api.RemoteControl.Client
{
	public partial class SimpleRemoteControlProvider
	{
		public void SwitchMenu()
		{
			logger.InfoFormat("[SimpleRemoteControlProvider] SwitchMenu on terminal {0} (module {1}).", terminalCode, moduleId);
		}

		public void IncreaseGuestNumber()
		{
			logger.InfoFormat("[SimpleRemoteControlProvider] IncreaseGuestNumber on terminal {0} (module {1}).", terminalCode, moduleId);
		}

		public void DecreaseGuestNumber()
		{
			logger.InfoFormat("[SimpleRemoteControlProvider] DecreaseGuestNumber on terminal {0} (module {1}).", terminalCode, moduleId);
		}

		public Task<string> GetTerminalLoadingStatusAsync(int timeout)
		{
			logger.InfoFormat("[SimpleRemoteControlProvider] GetTerminalLoadingStatus on terminal {0}, timeout {1}.", terminalCode, timeout);
			return Task.FromResult("[]");
		}
	}
}
