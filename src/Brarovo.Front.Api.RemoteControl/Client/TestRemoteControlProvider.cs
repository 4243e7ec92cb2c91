/*
 * Reports a terminal description for whichever plugin type is chosen at construction: the terminal
 * is named after the enum value, with code and mode left null. Loading-status requests are
 * answered with an empty string.
 */
using System;
using System.Threading.Tasks;
using Brarovo.Front.Api.Data.Organization;
using Brarovo.Front.Api.RemoteControl.Common;
using Brarovo.Front.Api.RemoteControl.Contracts;
using Brarovo.Front.Api.RemoteControl.Models;

namespace Brarovo.Front.Api.RemoteControl.Client
{
	public class TestRemoteControlProvider : IRemoteOperations
	{
		private readonly IOperationService operationService;
		private readonly ILog logger;
	    private readonly PluginType pluginType;
		private readonly int moduleId;

		/// <summary>
		/// A null operation service or logger throws ArgumentNullException; pluginType and moduleId
		/// are accepted unchecked.
		/// </summary>
		public TestRemoteControlProvider(IOperationService operationService, ILog logger, PluginType pluginType, int moduleId)
		{
			this.operationService = operationService ?? throw new ArgumentNullException(nameof(operationService));
			this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
		    this.pluginType = pluginType;
			this.moduleId = moduleId;
		}

		/// <summary>
		/// ToString("G") yields the member name, so PluginType.Kvs gives "Kvs", while an undefined
		/// numeric value gives its digits. The host terminal is fetched again on each call.
		/// </summary>
		public PartialPluginInfo GetTerminalInfo()
		{
			ITerminal host = operationService.GetHostTerminal();
			return new PartialPluginInfo()
			{
			    IsActive = true,
			    ModuleId = moduleId,
                TerminalMode = null,
                TerminalCode = null,
                TerminalName = pluginType.ToString("G"),
				RegisteredExternalOperation = Utils.GetUniqueOperationName(host.Id, pluginType)
			};
		}

	    /// <summary>
	    /// Completes synchronously with an empty string and never reads timeout.
	    /// </summary>
	    public async Task<string> GetTerminalLoadingStatusAsync(int timeout)
	    {
	        return string.Empty;
	    }
	}
}
