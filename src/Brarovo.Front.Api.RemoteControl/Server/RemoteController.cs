/*
 * Finds plugins running on terminals and sends them remote commands through the operation service
 * taken from PluginContext. FindAvailableTerminals sends a GetTerminalInfo request to every
 * terminal for the Kvs, Orb, Uhc, BB and Fri plugin types and collects the replies as PluginInfo
 * objects. Each command call takes its module identifier, registered operation name and host from
 * one of those objects. Commands serialize an OperationRequest, call the external operation and
 * read back an OperationResponse whose Exception marks a remote failure. Local exceptions are
 * caught and returned as error results rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brarovo.Front.Api.Data.Organization;
using Brarovo.Front.Api.RemoteControl.Common;
using Brarovo.Front.Api.RemoteControl.Contracts;
using Brarovo.Front.Api.RemoteControl.Models;

namespace Brarovo.Front.Api.RemoteControl.Server
{
    /// <summary>
    ///     Контроллер, управляющий плагинами.
    /// </summary>
    public class RemoteController : IRemoteController
    {
        #region Fields

        /// <summary>
        /// Module identifiers from the provider are used only during discovery; commands use the
        /// ModuleId the plugin itself reported.
        /// </summary>
        private readonly IModuleIdProvider moduleIdProvider;
        /// <summary>
        /// Terminal codes tried for Kvs and Orb plugins. Each code yields its own operation name,
        /// and an empty list disables discovery of those two types.
        /// </summary>
        private readonly List<string> availableKvsTerminalCodes;
        private readonly IOperationService operationService;
        private readonly ILog logger;

        #endregion

        #region Constructor

        /// <summary>
        /// Инициализирует экземпляр <see cref="RemoteController"/>.
        /// </summary>
        /// <param name="moduleIdProvider">Провайдер идентификаторов модулей.</param>
        /// <param name="availableKvsTerminalCodes">Список кодов терминалов, 
        /// на которых могут быть установлены плагины КВС. Имеет смысл для КВС с поддержкой нескольких 
        /// видов.</param>
        public RemoteController(IModuleIdProvider moduleIdProvider, List<string> availableKvsTerminalCodes = null)
        {
            // A null provider fails at once. A null code list becomes empty, so discovery still
            // runs for the other plugin types.
            this.moduleIdProvider = moduleIdProvider ?? throw new ArgumentNullException(nameof(moduleIdProvider));
            this.availableKvsTerminalCodes = availableKvsTerminalCodes ?? new List<string>();
            // The operation service and the log are read from PluginContext once, at construction;
            // later changes to PluginContext are not seen here.
            operationService = PluginContext.Operations;
            logger = PluginContext.Log;
        }

        #endregion

        #region Implementation of IRemoteController

        /// <inheritdoc />
        public IOperationResult<List<IPluginInfo>> FindAvailableTerminals()
        {
            try
            {
                var result = new List<IPluginInfo>();
                // The terminal list is materialized once, so all the probes below run over one
                // snapshot of it.
                var terminals = operationService.GetTerminals().ToList();
                foreach (var terminal in terminals)
                {
                    // The same serialized GetTerminalInfo request is sent to every plugin type on
                    // this terminal.
                    var request = new OperationRequest(OperationType.GetTerminalInfo);
                    var serializedRequest = request.ToJson();
                    // Each probe catches and logs its own failures. A plugin that is missing or
                    // fails on one terminal does not stop the search of other plugins or
                    // terminals.
                    TryFindKvsPlugin(result, terminal, serializedRequest, PluginType.Kvs);
                    TryFindKvsPlugin(result, terminal, serializedRequest, PluginType.Orb);
                    TryFindPlugin(result, terminal, serializedRequest, PluginType.Uhc);
                    TryFindPlugin(result, terminal, serializedRequest, PluginType.BB);
                    TryFindPlugin(result, terminal, serializedRequest, PluginType.Fri);
                }

                // Terminals and plugins that did not answer are simply absent from the list; an
                // empty list is still a success.
                return new SuccessOperationResult<List<IPluginInfo>>(result);
            }
            catch (Exception e)
            {
                // Reached when something outside the probes throws, such as listing the terminals.
                var message = $"Failed to get available terminals: {e.Message}.";
                logger.Error(message, e);
                return new ErrorOperationResult<List<IPluginInfo>>(message, e);
            }
        }

        /// <inheritdoc />
        public IOperationResult ServeCellN(IPluginInfo pluginInfo, int cellNumber)
        {
            // The cell number is sent as the Request of an OperationRequest<int>; it is not
            // checked here.
            return ExecuteOperationWithParam(pluginInfo, OperationType.ServeCellN, cellNumber);
        }

        /// <inheritdoc />
        public IOperationResult MoveToLeftCell(IPluginInfo pluginInfo)
        {
            // Every parameterless command follows this pattern: only the operation type is sent,
            // and the plugin's reply is reduced to success, error or not implemented.
            return ExecuteOperationWithoutParams(pluginInfo, OperationType.MoveToLeftCell);
        }

        /// <inheritdoc />
        public IOperationResult MoveToRightCell(IPluginInfo pluginInfo)
        {
            return ExecuteOperationWithoutParams(pluginInfo, OperationType.MoveToRightCell);
        }

        /// <inheritdoc />
        public IOperationResult Zoom(IPluginInfo pluginInfo)
        {
            return ExecuteOperationWithoutParams(pluginInfo, OperationType.Zoom);
        }

        /// <inheritdoc />
        public IOperationResult ParkOrder(IPluginInfo pluginInfo)
        {
            return ExecuteOperationWithoutParams(pluginInfo, OperationType.ParkOrder);
        }

        /// <inheritdoc />
        public IOperationResult GetLastOrderFromHistory(IPluginInfo pluginInfo)
        {
            return ExecuteOperationWithoutParams(pluginInfo, OperationType.GetLastOrderFromHistory);
        }

        /// <inheritdoc />
        public IOperationResult ServeCurrentCell(IPluginInfo pluginInfo)
        {
            return ExecuteOperationWithoutParams(pluginInfo, OperationType.ServeCurrentCell);
        }

        /// <inheritdoc />
        public IOperationResult ReturnFirstCell(IPluginInfo pluginInfo)
        {
            return ExecuteOperationWithoutParams(pluginInfo, OperationType.ReturnFirstCell);
        }

        /// <inheritdoc />
        public IOperationResult TerminalOn(IPluginInfo pluginInfo)
        {
            return ExecuteOperationWithoutParams(pluginInfo, OperationType.TerminalOn);
        }

        /// <inheritdoc />
        public IOperationResult TerminalOff(IPluginInfo pluginInfo)
        {
            return ExecuteOperationWithoutParams(pluginInfo, OperationType.TerminalOff);
        }

        /// <inheritdoc />
        public IOperationResult TouchscreenOn(IPluginInfo pluginInfo)
        {
            return ExecuteOperationWithoutParams(pluginInfo, OperationType.TouchscreenOn);
        }

        /// <inheritdoc />
        public IOperationResult TouchscreenOff(IPluginInfo pluginInfo)
        {
            return ExecuteOperationWithoutParams(pluginInfo, OperationType.TouchscreenOff);
        }

        /// <inheritdoc />
        public IOperationResult ScrollParked(IPluginInfo pluginInfo)
        {
            return ExecuteOperationWithoutParams(pluginInfo, OperationType.ScrollParked);
        }

        /// <inheritdoc />
        public IOperationResult ServeParked(IPluginInfo pluginInfo)
        {
            return ExecuteOperationWithoutParams(pluginInfo, OperationType.ServeParked);
        }

        /// <inheritdoc />
        public IOperationResult SwitchMenu(IPluginInfo pluginInfo)
        {
            return ExecuteOperationWithoutParams(pluginInfo, OperationType.SwitchMenu);
        }

        /// <inheritdoc />
        public IOperationResult IncreaseGuestNumber(IPluginInfo pluginInfo)
        {
            return ExecuteOperationWithoutParams(pluginInfo, OperationType.IncreaseGuestNumber);
        }

        /// <inheritdoc />
        public IOperationResult DecreaseGuestNumber(IPluginInfo pluginInfo)
        {
            return ExecuteOperationWithoutParams(pluginInfo, OperationType.DecreaseGuestNumber);
        }

        /// <inheritdoc />
        public IOperationResult SwitchUhcExchange(IPluginInfo pluginInfo, bool on)
        {
            // The flag is sent as an OperationRequest<bool>. Switching on and switching off use
            // one operation type and differ only in the Request value.
            return ExecuteOperationWithParam(pluginInfo, OperationType.SwitchUhcExchange, on);
        }

        /// <inheritdoc />
        public IOperationResult ServeAll(IPluginInfo pluginInfo)
        {
            return ExecuteOperationWithoutParams(pluginInfo, OperationType.ServeAll);
        }

        /// <inheritdoc />
        public IOperationResult<string> GetTerminalLoadingStatus(IPluginInfo pluginInfo, int timeout)
        {
            try
            {
                // Unlike the other commands, this one returns data. It therefore makes its own
                // call and reads the reply as OperationResponse<string>; the timeout is only
                // carried inside the request.
                var request = new OperationRequest<int>(OperationType.GetTerminalLoadingStatus, timeout);
                var serializedRequest = request.ToJson();
                // The call goes to the module, operation name and host that the plugin reported
                // during discovery.
                var result = operationService.CallExternalOperation<string, string>(pluginInfo.ModuleId,
                    "Brarovo.Front.Api.RemoteControl", pluginInfo.RegisteredExternalOperation, serializedRequest, pluginInfo.Host);
                // An empty or whitespace reply deserializes to null. The access below then throws
                // NullReferenceException, and the catch turns it into an error result.
                var response = result.FromJson<OperationResponse<string>>();
                if (response.Exception != null)
                {
                    var message = $"Remote operation {serializedRequest} failed: {response.Exception.Message}.";
                    logger.Error(message, response.Exception);
                    // This check works because ExceptionConverter recreates the remote exception's
                    // own type when that type resolves locally. Otherwise the exception arrives as
                    // a plain Exception and is reported as an error.
                    if (response.Exception is NotImplementedException)
                        return new NotImplementedOperationResult<string>(message, response.Exception);
                    return new ErrorOperationResult<string>(message, response.Exception);
                }

                logger.Info(
                    $"Remote operation {serializedRequest} on terminal {pluginInfo.Host.Name} succeeded.");
                // Result can be null if the plugin replied with neither a result nor an exception.
                return new SuccessOperationResult<string>(response.Result);
            }
            catch (Exception e)
            {
                var message = $"Remote operation failed: {e.Message}.";
                logger.Error(message, e);
                return new ErrorOperationResult<string>(message, e);
            }
        }

        #endregion

        #region Private methods

        private IOperationResult ExecuteOperationWithoutParams(IPluginInfo pluginInfo, OperationType operationType)
        {
            var request = new OperationRequest(operationType);
            var serializedRequest = request.ToJson();
            return ExecuteOperationInternal(pluginInfo, serializedRequest);
        }

        /// <summary>
        /// TParam must be serializable by Json.NET, because it is written into the request string.
        /// </summary>
        private IOperationResult ExecuteOperationWithParam<TParam>(IPluginInfo pluginInfo, OperationType operationType,
            TParam param)
        {
            var request = new OperationRequest<TParam>(operationType, param);
            var serializedRequest = request.ToJson();
            return ExecuteOperationInternal(pluginInfo, serializedRequest);
        }

        private IOperationResult ExecuteOperationInternal(IPluginInfo pluginInfo, string serializedRequest)
        {
            try
            {
                var result = operationService.CallExternalOperation<string, string>(pluginInfo.ModuleId,
                    "Brarovo.Front.Api.RemoteControl", pluginInfo.RegisteredExternalOperation, serializedRequest, pluginInfo.Host);
                // The reply is read as the non-generic response, so any Result the plugin includes
                // is ignored; only Exception decides the outcome.
                var response = result.FromJson<OperationResponse>();
                if (response.Exception != null)
                {
                    var message =
                        $"Remote operation {serializedRequest} failed: {response.Exception.Message}.";
                    logger.Error(message, response.Exception);
                    // A NotImplementedException from the plugin gives a not-implemented result
                    // instead of an error result.
                    if (response.Exception is NotImplementedException)
                        return new NotImplementedOperationResult(message, response.Exception);
                    return new ErrorOperationResult(message, response.Exception);
                }

                logger.Info(
                    $"Remote operation {serializedRequest} on terminal {pluginInfo.Host.Name} succeeded.");
                return new SuccessOperationResult();
            }
            catch (Exception e)
            {
                // Covers failures of the call itself, replies that fail to parse and null replies;
                // all of them are returned as error results rather than thrown.
                var message = $"Remote operation failed: {e.Message}.";
                logger.Error(message, e);
                return new ErrorOperationResult(message, e);
            }
        }

        /// <summary>
        /// Probes a plugin type that uses one operation name per terminal, built from the plugin
        /// type and the terminal id. It adds a PluginInfo when the reply carries no exception.
        /// </summary>
        private void TryFindPlugin(
            ICollection<IPluginInfo> result,
            ITerminal terminal,
            string serializedRequest,
            PluginType pluginType)
        {
            try
            {
                // The name has the form '<type>.Rmt.<id as 32 hex digits>' and is cut to
                // Constants.MaxOperationNameLength.
                var uniqueName = Utils.GetUniqueOperationName(terminal.Id, pluginType);
                var operationResult =
                    operationService.CallExternalOperation<string, string>(moduleIdProvider.GetModuleId(pluginType),
                        "Brarovo.Front.Api.RemoteControl", uniqueName, serializedRequest, terminal);
                var response = operationResult.FromJson<OperationResponse<PartialPluginInfo>>();
                // Remote failures during discovery are logged at Info level, and the plugin is
                // left out of the result.
                if (response.Exception != null)
                {
                    logger.Info(
                        $"Remote operation {serializedRequest} failed: {response.Exception.Message}.");
                    return;
                }

                // A reply with neither an exception nor a result makes the PluginInfo constructor
                // throw. The catch below logs it, so that plugin is also left out.
                result.Add(new PluginInfo(terminal, response.Result));
            }
            catch (Exception e)
            {
                logger.Info($"Search of plugin {pluginType:G} failed: {e.Message}.");
            }
        }

        private void TryFindKvsPlugin(
            ICollection<IPluginInfo> result,
            ITerminal terminal,
            string serializedRequest,
            PluginType pluginType)
        {
            // With no codes configured, no Kvs or Orb name can be built. The warning is written
            // once per plugin type per terminal on every discovery run.
            if (!availableKvsTerminalCodes.Any())
            {
                logger.Warn("Available KVS terminal code list is empty. Search of KVS terminal won't work.");
                return;
            }

            // Each configured code is tried as a separate plugin instance, so one terminal can add
            // several Kvs or Orb entries, one for each code that answers.
            foreach (var kvsTerminalCode in availableKvsTerminalCodes)
            {
                try
                {
                    // For example, code K1 gives '<type>.K1.Rmt.<id as 32 hex digits>', cut to
                    // Constants.MaxOperationNameLength. A blank code throws ArgumentNullException,
                    // which is logged, and the next code is tried.
                    var uniqueName =
                        Utils.GetUniqueOperationNameWithTerminalCode(terminal.Id, pluginType, kvsTerminalCode);
                    var operationResult =
                        operationService.CallExternalOperation<string, string>(
                            moduleIdProvider.GetModuleId(pluginType),
                            "Brarovo.Front.Api.RemoteControl", uniqueName, serializedRequest, terminal);
                    var response = operationResult.FromJson<OperationResponse<PartialPluginInfo>>();
                    if (response.Exception != null)
                    {
                        logger.Info(
                            $"Remote operation {serializedRequest} failed: {response.Exception.Message}.");
                        // Moves on to the next code instead of ending the search for this plugin
                        // type.
                        continue;
                    }

                    result.Add(new PluginInfo(terminal, response.Result));
                }
                catch (Exception e)
                {
                    logger.Info($"Search of plugin {PluginType.Kvs:G} failed: {e.Message}.");
                }
            }
        }

        #endregion
    }
}
