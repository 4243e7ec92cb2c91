/*
 * Caller-side contract for driving remote terminals. It first finds the available terminals, then
 * each command takes the target IPluginInfo and returns an IOperationResult holding a status and
 * error details. The commands mirror the Kvs, Uhc and ZalbeTro operation sets in a single
 * interface.
 */
using System.Collections.Generic;

namespace Brarovo.Front.Api.RemoteControl.Contracts
{
	public interface IRemoteController
	{
		/// <summary>
		/// The terminal list arrives wrapped in a result, so callers should check Status before
		/// reading Result.
		/// </summary>
		IOperationResult<List<IPluginInfo>> FindAvailableTerminals();

		/// <summary>
		/// Unlike the other members, this one returns a string result; the timeout is passed on
		/// with each call.
		/// </summary>
		IOperationResult<string> GetTerminalLoadingStatus(IPluginInfo pluginInfo, int timeout);
		
		IOperationResult ServeCellN(IPluginInfo pluginInfo, int cellNumber);

		IOperationResult ServeAll(IPluginInfo pluginInfo);
		
		IOperationResult MoveToLeftCell(IPluginInfo pluginInfo);

		IOperationResult MoveToRightCell(IPluginInfo pluginInfo);

		IOperationResult Zoom(IPluginInfo pluginInfo);

		IOperationResult ParkOrder(IPluginInfo pluginInfo);

		IOperationResult GetLastOrderFromHistory(IPluginInfo pluginInfo);

		IOperationResult ServeCurrentCell(IPluginInfo pluginInfo);

		IOperationResult ReturnFirstCell(IPluginInfo pluginInfo);

		IOperationResult TerminalOn(IPluginInfo pluginInfo);

		IOperationResult TerminalOff(IPluginInfo pluginInfo);

		IOperationResult TouchscreenOn(IPluginInfo pluginInfo);

		IOperationResult TouchscreenOff(IPluginInfo pluginInfo);

		IOperationResult ScrollParked(IPluginInfo pluginInfo);

		IOperationResult ServeParked(IPluginInfo pluginInfo);

		IOperationResult SwitchMenu(IPluginInfo pluginInfo);

		IOperationResult IncreaseGuestNumber(IPluginInfo pluginInfo);

		IOperationResult DecreaseGuestNumber(IPluginInfo pluginInfo);
		
		/// <summary>
		/// True switches the exchange on and false switches it off.
		/// </summary>
		IOperationResult SwitchUhcExchange(IPluginInfo pluginInfo, bool on);
	}
}
