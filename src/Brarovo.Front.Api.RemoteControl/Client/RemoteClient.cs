/*
 * Connects the front's external-operation mechanism to one operations object supplied by a plugin.
 * A caller builds the client and then calls RegisterOperations once. The object's runtime type
 * decides which operation types are recorded; the object is stored in remoteOperations, and an
 * external operation is registered under a name built from the host terminal's id and the plugin
 * type, plus terminalCode for Kvs and Orb. When the front invokes that operation,
 * ExternalOperationCallback parses a JSON request and calls the matching method if the stored
 * object implements the needed interface. It then returns a JSON response, and Dispose releases
 * the registration handle.
 */
using System;
using System.Collections.Generic;
using Brarovo.Front.Api.Data.Organization;
using Brarovo.Front.Api.RemoteControl.Common;
using Brarovo.Front.Api.RemoteControl.Contracts;
using Brarovo.Front.Api.RemoteControl.Models;
using IEntity = Brarovo.Front.Api.Data.Common.IEntity;

namespace Brarovo.Front.Api.RemoteControl.Client
{
    /// <summary>
    /// Клиент удалённого управления через внешнюю операцию фронта.
    /// </summary>
    public class RemoteClient : IRemoteClient
    {
        /// <summary>
        /// ИД-код терминала, который будет указывать на сервер.
        /// Если указан, то на сервер будет указывать только терминал с таким кодом. 
        /// Если не указан, то любой терминал.
        /// </summary>
        private readonly string terminalCode;

        /// <summary>
        /// API фронта
        /// </summary>
        private IOperationService operationService;

        /// <summary>
        /// Логгер
        /// </summary>
        private readonly ILog logger;

        /// <summary>
        /// Тип плагина
        /// </summary>
        private readonly PluginType pluginType;

        /// <summary>
        /// Экземпляр с операциями, с которыми работает клиент
        /// </summary>
        private IRemoteOperations remoteOperations;

        /// <summary>
        /// Секция по работе с внешними операциями
        /// </summary>
        private IDisposable operationsRegistration;

        /// <summary>
        /// Список зарегистрированных операций
        /// </summary>
        private readonly HashSet<OperationType> registeredOperationSet = new HashSet<OperationType>();

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="pluginType">Тип плагина</param>
        public RemoteClient(PluginType pluginType)
        {
            // Kvs is accepted only by the other constructor, which sets terminalCode.
            // RegisterExternalOperation puts that code into the operation name for Kvs and Orb.
            // Through this constructor terminalCode stays null.
            if (pluginType == PluginType.Kvs)
                throw new ArgumentException($"Invalid plugin type: {pluginType}.");

            // Both services are taken from the static PluginContext once, at construction. Every
            // later call on this client uses these stored references.
            operationService = PluginContext.Operations;
            logger = PluginContext.Log;
			
            this.pluginType = pluginType;
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="pluginType">Тип плагина</param>
        /// <param name="terminalCode">ИД-код терминала, который будет указывать на сервер. Код терминала можно увидеть в файле api_terminal.xml на КЗ. Может быть пустым если терминалов на КЗ нет</param>
        public RemoteClient(PluginType pluginType, string terminalCode)
        {
            // Null is rejected, but an empty string is accepted. Unlike the other constructor, any
            // plugin type is allowed here, Kvs included.
            this.terminalCode = terminalCode ?? throw new ArgumentNullException(nameof(terminalCode));
            operationService = PluginContext.Operations;
            logger = PluginContext.Log;

            this.pluginType = pluginType;
        }

        /// <summary>
        /// Зарегистрировать операции
        /// </summary>
        /// <param name="operations">Операции</param>
        public void RegisterOperations<TOperations>(TOperations operations) where TOperations : IRemoteOperations
        {
            // A null argument is rejected before any state changes.
            if (operations == null)
                throw new ArgumentNullException(nameof(operations));

            // Only the runtime type matters, and the cases are tested in order, so the first
            // matching interface wins. For example, an object that implements both
            // IRemoteOperationsKvs and IRemoteOperationsUhc is registered as KVS and gets the KVS
            // operation set.
            switch (operations)
            {
                case IRemoteOperationsKvs kvs:
                    RegisterOperationsKvs(kvs);
                    logger.InfoFormat("Registered {0} operation service.", nameof(IRemoteOperationsKvs));
                    break;
                case IRemoteOperationsZalbeTro zalbeTro:
                    RegisterOperationsZalbeTro(zalbeTro);
                    logger.InfoFormat("Registered {0} operation service.", nameof(IRemoteOperationsZalbeTro));
                    break;
                case IRemoteOperationsUhc uhc:
                    RegisterOperationsUhc(uhc);
                    logger.InfoFormat("Registered {0} operation service.", nameof(IRemoteOperationsUhc));
                    break;
                case IRemoteOperationsMiniOrb miniOrb:
                    RegisterOperationsMiniOrb(miniOrb);
                    logger.InfoFormat("Registered {0} operation service.", nameof(IRemoteOperationsMiniOrb));
                    break;
                case IRemoteOperationsFries fries:
                    RegisterOperationsFries(fries);
                    logger.InfoFormat("Registered {0} operation service.", nameof(IRemoteOperationsFries));
                    break;
                // An object that implements none of the specialised interfaces gets only the basic
                // set. In the callback, every operation except GetTerminalInfo then ends in an
                // error response.
                default:
                    RegisterOperationsBasic(operations);
                    logger.InfoFormat("Registered {0} operation service.", nameof(IRemoteOperations));
                    break;
            }

            // This runs only if the Register call above did not throw. A second RegisterOperations
            // call throws in that call, because remoteOperations is already set, so a client
            // registers at most one external operation and never overwrites
            // operationsRegistration.
            RegisterExternalOperation();
        }

        public void Dispose()
        {
            // This does nothing if RegisterOperations never completed. The field is not cleared
            // afterwards, so a second Dispose calls the same handle again.
            operationsRegistration?.Dispose();
        }

        /// <summary>
        /// Зарегистрировать базовый набор операций
        /// </summary>
        /// <param name="operations">Операции</param>
        private void RegisterOperationsBasic(IRemoteOperations operations)
        {
            // Every Register method checks remoteOperations as its once-only guard. Whichever
            // registration ran first blocks all later ones, whatever their kind.
            if (remoteOperations != null)
                throw new InvalidOperationException("Remote basic operations already registered.");

            remoteOperations = operations;

            // GetTerminalInfo is recorded for every kind. The callback calls it through the base
            // interface, so any stored object can serve it.
            registeredOperationSet.Add(OperationType.GetTerminalInfo);
        }

        /// <summary>
        /// Зарегистрировать типизированные операции UHC
        /// </summary>
        /// <param name="operations">Операции</param>
        private void RegisterOperationsUhc(IRemoteOperationsUhc operations)
        {
            // The same guard as the basic set. UHC adds menu switching and guest-count changes,
            // and the callback accepts those only from an IRemoteOperationsUhc object.
            if (remoteOperations != null)
                throw new InvalidOperationException("Remote operations for UHC already registered.");

            remoteOperations = operations;

            registeredOperationSet.Add(OperationType.GetTerminalInfo);
            registeredOperationSet.Add(OperationType.SwitchMenu);
            registeredOperationSet.Add(OperationType.IncreaseGuestNumber);
            registeredOperationSet.Add(OperationType.DecreaseGuestNumber);
            registeredOperationSet.Add(OperationType.GetTerminalLoadingStatus);
        }

        /// <summary>
        /// Зарегистрировать типизированные операции KVS
        /// </summary>
        /// <param name="operations">Операции</param>
        private void RegisterOperationsKvs(IRemoteOperationsKvs operations)
        {
            // KVS records the largest set. Only a KVS object passes the callback's checks for cell
            // navigation, parking, zoom and terminal power operations.
            if (remoteOperations != null)
                throw new InvalidOperationException("Remote operations for KVS already registered.");

            remoteOperations = operations;

            registeredOperationSet.Add(OperationType.GetTerminalInfo);
            registeredOperationSet.Add(OperationType.ParkOrder);
            registeredOperationSet.Add(OperationType.Zoom);
            registeredOperationSet.Add(OperationType.ScrollParked);
            registeredOperationSet.Add(OperationType.ServeParked);
            registeredOperationSet.Add(OperationType.TerminalOff);
            registeredOperationSet.Add(OperationType.TerminalOn);
            registeredOperationSet.Add(OperationType.TerminalOff);
            registeredOperationSet.Add(OperationType.TerminalOn);
            registeredOperationSet.Add(OperationType.ReturnFirstCell);
            registeredOperationSet.Add(OperationType.ServeCellN);
            registeredOperationSet.Add(OperationType.ServeCurrentCell);
            registeredOperationSet.Add(OperationType.MoveToLeftCell);
            registeredOperationSet.Add(OperationType.MoveToRightCell);
            registeredOperationSet.Add(OperationType.GetLastOrderFromHistory);
            registeredOperationSet.Add(OperationType.ServeAll);
            registeredOperationSet.Add(OperationType.GetTerminalLoadingStatus);
        }

        /// <summary>
        /// Зарегистрировать типизированные операции для лучшего бургера
        /// </summary>
        /// <param name="operations">Операции</param>
        private void RegisterOperationsZalbeTro(IRemoteOperationsZalbeTro operations)
        {
            // ZalbeTro shares ServeCellN and ServeAll with KVS. The callback handles both
            // operations with a switch over these two interfaces, and SwitchUhcExchange is
            // specific to ZalbeTro.
            if (remoteOperations != null)
                throw new InvalidOperationException("Remote operations for ZalbeTro already registered.");

            remoteOperations = operations;

            registeredOperationSet.Add(OperationType.GetTerminalInfo);
            registeredOperationSet.Add(OperationType.ServeCellN);
            registeredOperationSet.Add(OperationType.SwitchUhcExchange);
            registeredOperationSet.Add(OperationType.ServeAll);
            registeredOperationSet.Add(OperationType.GetTerminalLoadingStatus);
        }

        /// <summary>
        /// Зарегистрировать типизированные операции для миниОрб
        /// </summary>
        /// <param name="operations">Операции</param>
        private void RegisterOperationsMiniOrb(IRemoteOperationsMiniOrb operations)
        {
            // An object that reaches this method did not match Kvs, ZalbeTro or Uhc first. In the
            // callback it can therefore serve only GetTerminalInfo and GetTerminalLoadingStatus.
            if (remoteOperations != null)
                throw new InvalidOperationException("Remote operations for ZalbeTro already registered.");

            remoteOperations = operations;

            registeredOperationSet.Add(OperationType.GetTerminalInfo);
            registeredOperationSet.Add(OperationType.GetTerminalLoadingStatus);
        }

        /// <summary>
        /// Зарегистрировать типизированные операции для лучшей картошки фри
        /// </summary>
        /// <param name="operations">Операции</param>
        private void RegisterOperationsFries(IRemoteOperationsFries operations)
        {
            // Fries is tested after every other specialised kind, so an object registered here
            // also serves only GetTerminalInfo and GetTerminalLoadingStatus.
            if (remoteOperations != null)
                throw new InvalidOperationException("Remote operations for ZalbeTro already registered.");

            remoteOperations = operations;

            registeredOperationSet.Add(OperationType.GetTerminalInfo);
            registeredOperationSet.Add(OperationType.GetTerminalLoadingStatus);
        }

        /// <summary>
        /// Зарегистрировать внешнюю операцию
        /// </summary>
        private void RegisterExternalOperation()
        {
            // Подписываем внешнюю операцию с привязкой к ID текущей машины
            ITerminal host = operationService.GetHostTerminal();
            // The name comes from host.Id and pluginType. terminalCode is added only for Kvs and
            // Orb, so two clients of these types on one host can be given different names by their
            // codes.
            var externalOperationName = (pluginType == PluginType.Kvs || pluginType == PluginType.Orb) 
                ? Utils.GetUniqueOperationNameWithTerminalCode(host.Id, pluginType, terminalCode)
                : Utils.GetUniqueOperationName(host.Id, pluginType);

            // Именно регистрация операции. Фронт будет запрашивать у плагина данные при необходимости
            operationsRegistration = operationService.RegisterExternalOperation<string, string>(
                "Brarovo.Front.Api.RemoteControl",
                externalOperationName,
                ExternalOperationCallback);
            // This is logged only after the front returned the registration handle, so the message
            // confirms operationsRegistration was stored.
            logger.InfoFormat("Registered external operation for {0} on host {1}.", externalOperationName, host.Name);
        }

         /// <summary>
        /// Обработчик внешней операции от Фронта
        /// </summary>
        private string ExternalOperationCallback((string operationParameters, string callerPluginName, int callerTerminalNumber, Guid callerTerminalId) parameters)
        {
            (string operationParameters, string callerPluginName, int callerTerminalNumber, Guid callerTerminalId) = parameters;

            // The raw JSON parameters are logged before parsing. A request that fails to
            // deserialize still leaves its text in the log.
            logger.InfoFormat("Requested external operation {0}. " +
                          "callerPluginName: {1}, " +
                          "callerPluginModuleId: {2}, " +
                          "callerTerminalId: {3}",
                          operationParameters, callerPluginName, callerTerminalNumber, callerTerminalId);

            // Десириализуем Request
            var operationRequest = operationParameters.FromJson<OperationRequest<object>>();

            // Deserialization happens above this try, so an exception from it propagates out of
            // the callback. Inside the try, every exception becomes a JSON error response,
            // including the ArgumentException and NotImplementedException thrown below.
            try
            {
                // Each case either returns its own response or breaks to the shared empty success
                // response after the switch. A failed interface test throws
                // NotImplementedException, which means the stored kind does not support that
                // operation.
                switch (operationRequest.OperationType)
                {
                    case OperationType.GetTerminalInfo:
                        {
                            // The result is sent back as the response payload. This is one of only
                            // two cases that return data to the caller.
                            var terminalInfo = remoteOperations.GetTerminalInfo();
                            return new OperationResponse<object>(operationRequest.OperationType, terminalInfo).ToJson();
                        }

                    case OperationType.ServeCellN:
                        {
                            // Request is an object from JSON and is parsed through its string
                            // form. A Request whose string is "3" gives index 3; null, "abc" or
                            // "3.5" fail TryParse and lead to an ArgumentException.
                            if (!int.TryParse(operationRequest.Request?.ToString(), out var index))
                                throw new ArgumentException(
                                    $"Invalid argument {operationRequest.Request}. Should be a number.");

                            // Only KVS and ZalbeTro objects serve a cell by index. The index is
                            // passed on here without any range check.
                            switch (remoteOperations)
                            {
                                case IRemoteOperationsKvs kvs:
                                    kvs.ServeCellN(index);
                                    break;
                                case IRemoteOperationsZalbeTro burger:
                                    burger.ServeCellN(index);
                                    break;
                                default:
                                    throw new NotImplementedException(
                                        $"Operation type {operationRequest.OperationType} is not implemented.");
                            }
                            break;
                        }
                    // The single-interface cases below follow one pattern. The pattern match both
                    // checks the kind and gives a typed variable, nothing is read from Request,
                    // and the reply is the empty success response.
                    case OperationType.MoveToLeftCell:
                        if (!(remoteOperations is IRemoteOperationsKvs kvsLeftCell))
                        {
                            throw new NotImplementedException(
                                $"Operation type {operationRequest.OperationType} is not implemented.");
                        }

                        kvsLeftCell.MoveToLeftCell();
                        break;
                    case OperationType.MoveToRightCell:
                        if (!(remoteOperations is IRemoteOperationsKvs kvsRightCell))
                        {
                            throw new NotImplementedException(
                                $"Operation type {operationRequest.OperationType} is not implemented.");
                        }

                        kvsRightCell.MoveToRightCell();
                        break;
                    case OperationType.Zoom:
                        if (!(remoteOperations is IRemoteOperationsKvs kvsZoom))
                        {
                            throw new NotImplementedException(
                                $"Operation type {operationRequest.OperationType} is not implemented.");
                        }

                        kvsZoom.Zoom();
                        break;
                    case OperationType.ParkOrder:
                        if (!(remoteOperations is IRemoteOperationsKvs kvsPark))
                        {
                            throw new NotImplementedException(
                                $"Operation type {operationRequest.OperationType} is not implemented.");
                        }

                        kvsPark.ParkOrder();
                        break;
                    // SwitchMenu and both guest-number cases accept only a UHC object.
                    case OperationType.SwitchMenu:
                        if (!(remoteOperations is IRemoteOperationsUhc uhcMenu))
                        {
                            throw new NotImplementedException(
                                $"Operation type {operationRequest.OperationType} is not implemented.");
                        }

                        uhcMenu.SwitchMenu();
                        break;
                    case OperationType.SwitchUhcExchange:
                        if (!(remoteOperations is IRemoteOperationsZalbeTro burgerExchange))
                        {
                            throw new NotImplementedException(
                                $"Operation type {operationRequest.OperationType} is not implemented.");
                        }

                        // bool.TryParse ignores case and trims surrounding whitespace, so "true",
                        // "False" and " true " all parse. "1", "yes" or a null Request fail and
                        // lead to an ArgumentException.
                        if(bool.TryParse(operationRequest.Request?.ToString(), out var exchange))
                            burgerExchange.SwitchUhcExchange(exchange);
                        else
                            throw new ArgumentException($"Invalid argument {operationRequest.Request}. Should be a boolean value.");
                        break;
                    case OperationType.IncreaseGuestNumber:
                        if (!(remoteOperations is IRemoteOperationsUhc uhcGuestIncrease))
                        {
                            throw new NotImplementedException(
                                $"Operation type {operationRequest.OperationType} is not implemented.");
                        }

                        uhcGuestIncrease.IncreaseGuestNumber();
                        break;
                    case OperationType.DecreaseGuestNumber:

                        if (!(remoteOperations is IRemoteOperationsUhc uhcGuestDecrease))
                        {
                            throw new NotImplementedException(
                                $"Operation type {operationRequest.OperationType} is not implemented.");
                        }

                        uhcGuestDecrease.DecreaseGuestNumber();
                        break;
                    case OperationType.GetLastOrderFromHistory:
                        if (!(remoteOperations is IRemoteOperationsKvs kvsLastOrder))
                        {
                            throw new NotImplementedException(
                                $"Operation type {operationRequest.OperationType} is not implemented.");
                        }

                        // Any value this call returns is not put into the response. The caller
                        // gets only the empty success response.
                        kvsLastOrder.GetLastOrderFromHistory();
                        break;
                    case OperationType.ServeCurrentCell:
                        if (!(remoteOperations is IRemoteOperationsKvs kvsServeCell))
                        {
                            throw new NotImplementedException(
                                $"Operation type {operationRequest.OperationType} is not implemented.");
                        }

                        kvsServeCell.ServeCurrentCell();
                        break;
                    case OperationType.ReturnFirstCell:
                        if (!(remoteOperations is IRemoteOperationsKvs kvsFirstCell))
                        {
                            throw new NotImplementedException(
                                $"Operation type {operationRequest.OperationType} is not implemented.");
                        }

                        kvsFirstCell.ReturnFirstCell();
                        break;
                    case OperationType.TerminalOn:
                        if (!(remoteOperations is IRemoteOperationsKvs kvsTerminalOn))
                        {
                            throw new NotImplementedException(
                                $"Operation type {operationRequest.OperationType} is not implemented.");
                        }

                        kvsTerminalOn.TerminalOn();
                        break;
                    case OperationType.TerminalOff:
                        if (!(remoteOperations is IRemoteOperationsKvs kvsTerminalOff))
                        {
                            throw new NotImplementedException(
                                $"Operation type {operationRequest.OperationType} is not implemented.");
                        }

                        kvsTerminalOff.TerminalOff();
                        break;
                    case OperationType.TouchscreenOn:
                        if (!(remoteOperations is IRemoteOperationsKvs kvsTouchscreenOn))
                        {
                            throw new NotImplementedException(
                                $"Operation type {operationRequest.OperationType} is not implemented.");
                        }

                        kvsTouchscreenOn.TouchscreenOn();
                        break;
                    case OperationType.TouchscreenOff:
                        if (!(remoteOperations is IRemoteOperationsKvs kvsTouchscreenOff))
                        {
                            throw new NotImplementedException(
                                $"Operation type {operationRequest.OperationType} is not implemented.");
                        }

                        kvsTouchscreenOff.TouchscreenOff();
                        break;
                    case OperationType.ScrollParked:
                        if (!(remoteOperations is IRemoteOperationsKvs kvsScroll))
                        {
                            throw new NotImplementedException(
                                $"Operation type {operationRequest.OperationType} is not implemented.");
                        }

                        kvsScroll.ScrollParked();
                        break;
                    case OperationType.ServeParked:
                        if (!(remoteOperations is IRemoteOperationsKvs kvsServeOrder))
                        {
                            throw new NotImplementedException(
                                $"Operation type {operationRequest.OperationType} is not implemented.");
                        }

                        kvsServeOrder.ServeParked();
                        break;
                    // ServeAll, like ServeCellN, is served by KVS and ZalbeTro objects only. Any
                    // other kind falls to the default and throws.
                    case OperationType.ServeAll:
                        switch (remoteOperations)
                        {
                            case IRemoteOperationsKvs kvsServeAll:
                                kvsServeAll.ServeAll();
                                break;
                            case IRemoteOperationsZalbeTro burgerServeAll:
                                burgerServeAll.ServeAll();
                                break;
                            default:
                                throw new NotImplementedException(
                                    $"Operation type {operationRequest.OperationType} is not implemented.");
                        }
                        break;
                    case OperationType.GetTerminalLoadingStatus:
                        logger.Info("Start get loading data response");
                        // The empty string is only a starting value. Every path through the switch
                        // below either assigns resultOperation or throws.
                        var resultOperation = string.Empty;

                        // Request carries the timeout and is parsed in the same way as the
                        // ServeCellN index. The value is passed on as given, so zero or a negative
                        // number reaches the implementation unchanged.
                        if (!int.TryParse(operationRequest.Request?.ToString(), out var timeout))
                            throw new ArgumentException(
                                $"Invalid argument {operationRequest.Request}. Should be a number.");

                        // Every specialised kind can answer this operation, so only a basic object
                        // reaches the default.
                        switch (remoteOperations)
                        {
                            case IRemoteOperationsKvs kvs:
                                // .Result blocks the callback thread until the task finishes. If
                                // the task faults, .Result throws an AggregateException, and the
                                // catch below turns it into an error response.
                                resultOperation = kvs.GetTerminalLoadingStatusAsync(timeout).Result;
                                break;
                            case IRemoteOperationsZalbeTro burger:
                                resultOperation = burger.GetTerminalLoadingStatusAsync(timeout).Result;
                                break;
                            case IRemoteOperationsUhc uhc:
                                resultOperation = uhc.GetTerminalLoadingStatusAsync(timeout).Result;
                                break;
                            case IRemoteOperationsMiniOrb miniOrb:
                                resultOperation = miniOrb.GetTerminalLoadingStatusAsync(timeout).Result;
                                break;
                            case IRemoteOperationsFries friesOperations:
                                resultOperation = friesOperations.GetTerminalLoadingStatusAsync(timeout).Result;
                                break;
                            default:
                                throw new NotImplementedException(
                                        $"Operation type {operationRequest.OperationType} is not implemented.");
                        }

                        logger.Info("End get loading data response");
                        // A null result from the implementation is reported as an error carrying
                        // "Result operation was empty", not as a success without data.
                        if (resultOperation != null)
                        {
                            logger.Info("Get result response " + resultOperation);
                            return new OperationResponse<string>(
                                operationRequest.OperationType,
                                resultOperation).ToJson();
                        }
                        return new OperationResponse(operationRequest.OperationType, new Exception("Result operation was empty")).ToJson();
                    default:
                        // An operation type with no case here throws. Through the catch below, the
                        // caller receives it as an error response.
                        throw new ArgumentOutOfRangeException();
                }
                // Every case that breaks ends here, meaning the action ran without throwing. The
                // response carries only the operation type and no payload.
                return new OperationResponse(operationRequest.OperationType)
                    .ToJson();
                
            }
            catch (Exception e)
            {
                // Any exception raised during dispatch becomes a JSON response that carries the
                // requested operation type and the exception. Bad arguments, unsupported kinds and
                // failures inside operations therefore all return normally to the front as data.
                return new OperationResponse<object>(operationRequest.OperationType, e).ToJson();
            }
        }
    }
}
