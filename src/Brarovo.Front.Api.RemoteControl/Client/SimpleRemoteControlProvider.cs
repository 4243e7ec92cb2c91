/*
 * Builds the terminal description reported by a UHC remote-operations provider, and tags it with
 * an operation name derived from the host terminal's id and PluginType.Uhc.
 */
using System;
using Brarovo.Front.Api.Data.Organization;
using Brarovo.Front.Api.RemoteControl.Common;
using Brarovo.Front.Api.RemoteControl.Contracts;
using Brarovo.Front.Api.RemoteControl.Models;

namespace Brarovo.Front.Api.RemoteControl.Client
{
	public partial class SimpleRemoteControlProvider : IRemoteOperationsUhc
	{
		private readonly IOperationService operationService;
		private readonly ILog logger;
		private readonly string terminalCode;
		private readonly int routingModuleId;
		private readonly int moduleId;

		/// <summary>
		/// A null operation service, logger or terminal code throws ArgumentNullException here; the
		/// two integer ids are stored as given, with no range check.
		/// </summary>
		public SimpleRemoteControlProvider(IOperationService operationService, ILog logger, string terminalCode, int routingModuleId, int moduleId)
		{
			this.operationService = operationService ?? throw new ArgumentNullException(nameof(operationService));
			this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
			this.terminalCode = terminalCode ?? throw new ArgumentNullException(nameof(terminalCode));
			this.routingModuleId = routingModuleId;
			this.moduleId = moduleId;
		}

        /// <summary>
        /// Fetches the host terminal on every call, so a null host makes host.Id throw. Code, mode
        /// and name are fixed literals that do not depend on the constructor arguments.
        /// </summary>
        public PartialPluginInfo GetTerminalInfo()
		{
			ITerminal host = operationService.GetHostTerminal();
			return new PartialPluginInfo()
			{
			    IsActive = true,
                TerminalCode = "TEST001",
			    TerminalMode = "TEST",
			    TerminalName = "TEST001",
				RegisteredExternalOperation = Utils.GetUniqueOperationName(host.Id, PluginType.Uhc)
			};
		}
	}
}
