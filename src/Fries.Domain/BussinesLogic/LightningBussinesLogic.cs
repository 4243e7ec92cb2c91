/*
 * Connects an Avalonia front end to an application server over TCP, driven by a component-loading
 * checker. Start builds the view and user-action translator, then starts the checker; when the
 * checker reports the settings component as loaded, the TCP client is created once, subscribed and
 * started, and a watchdog task marks the connection component as failed if no message arrives in
 * time. Incoming messages either answer a terminal loading-status request or go to the view, while
 * user inputs are turned into text messages and sent. Stop tears everything down once.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Media;
using Brarovo.MessageChannel.Tcp.Client;
using Brarovo.MessageChannel.Tcp.Client.Client;
using Brarovo.MessageChannel.Tcp.Client.Contracts;
using Brarovo.MessageChannel.Tcp.Client.EventArguments;
using ComponentDefinitionStateId = Brarovo.Front.Api.IxleMex.Common.LoadingStatus.Enums.ComponentDefinitionStateId;
using Brarovo.Front.Api.IxleMex.Common.LoadingStatus.Interfaces;
using Splat;
using Brarovo.Front.Api.IxleMex.Common;
using Brarovo.Front.Api.IxleMex.Common.Helpers;
using Brarovo.Front.Api.IxleMex.Common.Interfaces;
using Brarovo.Front.Api.IxleMex.Domain.Enums;
using Fries.Domain.Logging.Interfaces;
using Fries.Domain.BussinesLogic.Entities;
using Fries.Domain.Interfaces;
using LoadingStatus.Checker;

using LightningFront.CommonV2.Communication.Interfaces;
using Brarovo.Front.Api.IxleMex.Common.LoadingStatus.Helpers;


namespace Fries.Domain.BussinesLogic
{
    /// <summary>
    /// Агент для Avalonia
    /// </summary>
    public class LightningBussinesLogic : IAgent
    {
        /// <summary>
        /// Stays null until the checker reports the settings component ready; handlers and Send use
        /// it only after that.
        /// </summary>
        private ITcpClient tcpClient;
        /// <summary>
        /// Guards isTcpClientConnected across the connect and disconnect callbacks, which can
        /// arrive on client threads.
        /// </summary>
        private readonly object lockObject = new object();
        /// <summary>
        /// Serializes every change to checker component states, from the checker callback, the
        /// watchdog task and the first received message.
        /// </summary>
        private readonly object checkerLocker = new object();
        private readonly IConfigs config;
        private bool isTcpClientConnected;
        private bool isInitialized;

        private Fries.Domain.BussinesLogic.Logics.LightningView view;
        private Fries.Domain.BussinesLogic.Logics.UserActions actions;

        private readonly IBussinesFriesLog logger;
        /// <summary>
        /// Full configured attempt count, shown by the view on failures; the connector itself gets
        /// one less.
        /// </summary>
        private readonly int connectionAttempts;
        private readonly InputDevicesSettings inputDevicesSettings;
        private readonly IEventViewerHelper eventViewerHelper;
        private readonly IComponentChecker<IComponentDefinitionState> checker;
        /// <summary>
        /// One-shot latch: once set, later checker changes never create a second client, even if
        /// creation failed.
        /// </summary>
        private bool tcpClientStarted;
        /// <summary>
        /// Set on the first received message; marks the point where the connection component
        /// becomes Success.
        /// </summary>
        private bool connected;

        /// <summary>
        /// Cancelled by Stop so the watchdog task ends without reporting a connection error.
        /// </summary>
        private readonly CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
        private readonly IErrorParser errorParser;
        private Task taskWaitingPluginConnection;
        private bool isStopped = false;
        public string Id { get; private set; }

        public event LightningFront.CommonV2.Communication.Interfaces.IAgent.AgentEventHandler Event;

        /// <summary>
        /// Конструктор.
        /// </summary>
        /// <param name="log">Логгер системы.</param>
        /// <param name="config">Конфигурация системы</param>
        public LightningBussinesLogic(IComponentChecker<IComponentDefinitionState> checker, IBussinesFriesLog log, IConfigs config, IErrorParser errorParser)
        {
            // Only log, config, FrontConfig and InputDevicesSettings are validated;
            // FrontConfig.Server is read directly.
            logger = log ?? throw new ArgumentNullException("log");
            this.config = config ?? throw new ArgumentNullException("config");
            if(config.FrontConfig == null)
                throw new ArgumentNullException("FrontConfig");

            connectionAttempts = config.FrontConfig.Server.ConnectionAttempts;
            // Without an EventLogging section, events go to the "Application" source and journal
            // with debug event logging off.
            if (config.FrontConfig.EventLogging != null)
                eventViewerHelper = new EventViewerHelper(log.CurrentLogger, config.FrontConfig.EventLogging.SourceName, config.FrontConfig.EventLogging.JournalName, config.FrontConfig.EventLogging.DebugEventLogging);
            else
                eventViewerHelper = new EventViewerHelper(log.CurrentLogger, "Application", "Application", false);

            inputDevicesSettings = config.InputDevicesSettings ?? throw new ArgumentNullException("InputDevicesSettings");
            // The timer service is optional; if none is registered, this call does nothing.
            Locator.Current.GetService<ITimerService>()?.StartTimer();

            Id = String.Empty;
            // A no-op handler keeps Event non-null, because Start passes its current value to the
            // view.
            Event = (e, s) => { };


            this.checker = checker;
            // Subscribed before Start, so the handler is ready when StartProcessing begins raising
            // changes.
            checker.Changed += CheckerOnChanged;
            this.errorParser = errorParser;

            log.Info("LightningBussinesLogic is started.");
        }

        /// <summary>
        /// Runs on each checker change, but does work only the first time the settings component
        /// reaches Success or Warning while no client has been started.
        /// </summary>
        private void CheckerOnChanged(IComponentChecker<IComponentDefinitionState> sender)
        {
            lock (checkerLocker)
            {
                var definitionState = CheckerHelper.GetComponentDefinitionByStateId(sender, ComponentDefinitionStateId.SettingsUI).State;
                if (!tcpClientStarted && (definitionState.Status == global::LoadingStatus.Helpers.Enums.Status.Success || definitionState.Status == global::LoadingStatus.Helpers.Enums.Status.Warning))
                {
                    tcpClientStarted = true;

                    // The connection component is taken before the client exists so both the
                    // creation error path and the watchdog can report on it.
                    var definition = CheckerHelper.GetComponentDefinitionByStateId(checker, ComponentDefinitionStateId.ConnectionUI);
                    
                    try
                    {
                        tcpClient = CreateTcpClient(config.FrontConfig);
                    }
                    catch (Exception ex)
                    {
                        logger?.Error(ex.ToString());
                        // The monitor is reentrant, so this nested lock on the same object does
                        // not block.
                        lock (checkerLocker)
                        {
                            definition.Error($"Не удается установить соединение с сервером приложения. Необходимо проверить конфигурационные файлы. {ex.Message}");
                        }
                        return;
                    }
                    
                    
                    // Handlers are attached before Start so no connection or message event is
                    // raised unobserved.
                    SubscribeToTcpClientEvents();
                    tcpClient.Start();
                    logger?.Info("[LightningBussinesLogic:CheckerOnChanged] tcpClient is started.");
                    taskWaitingPluginConnection = Task.Run(() =>
                    {
                        try
                        {
                            // The setting is in seconds; for example, 30 gives a 30000 ms delay.
                            // Cancellation throws from Wait and is caught below.
                            Task.Delay(config.FrontConfig.FrontSettings.MaximalPluginNotAvaialableTime*1000, cancellationTokenSource.Token).Wait(cancellationTokenSource.Token);
                        }
                        catch (OperationCanceledException)
                        {
                            logger?.Info("Get canceled exception. Break operation");
                        }

                        // After Stop cancels the token, the task returns here and never marks an
                        // error.
                        if (cancellationTokenSource.IsCancellationRequested)
                            return;

                        lock (checkerLocker)
                        {
                            // Success is set only by the first received message, so a connection
                            // that opened but sent nothing still counts as failed here.
                            if (definition.State.Status != global::LoadingStatus.Helpers.Enums.Status.Success)
                            {
                                definition.Error($"Не удается установить соединение с сервером приложения.");
                            }
                        }
                    }, cancellationTokenSource.Token);
                }
            }
        }

        /// <summary>
        /// Runs once. The view gets Event's invocation list as it is now, so handlers added later
        /// are not in that delegate. The view must exist before StartProcessing, because the
        /// processing leads to client creation and handlers that call view.
        /// </summary>
        public void Start()
        {
            if (isInitialized) return;
            view = new Logics.LightningView(checker, Event, eventViewerHelper, config, errorParser);
            actions = new Logics.UserActions(view, inputDevicesSettings);
            isInitialized = true;
            checker.StartProcessing();
        }


        /// <summary>
        /// Создание клиента для связи с сервером
        /// </summary>
        /// <param name="frontConfig"></param>
        /// <returns></returns>
        private BrarovoTcpClientConnector CreateTcpClient(IFrontConfig frontConfig)
        {
            // Throws ArgumentException, which CheckerOnChanged catches and reports on the
            // connection component.
            if (frontConfig == null)
                throw new ArgumentException("Invalid configuration. FrontConfig is not set.");

            // Two endpoints share the first octet and differ by last octet: the main server at
            // index 0 and the second at index 1.
            var servers = new List<ServerInfo>
            {
                new ServerInfo(frontConfig.Server.FirstIpOctet, frontConfig.Server.MainServerLastIpOctet, 0),
                new ServerInfo(frontConfig.Server.FirstIpOctet, frontConfig.Server.SecondServerLastIpOctet, 1)
            };

            // The connector receives ConnectionAttempts minus one; for example, 3 configured
            // attempts pass 2.
            return new BrarovoTcpClientConnector(servers,
                frontConfig.Server.TcpPortNumber, frontConfig.Server.ConnectionTimeout,
                frontConfig.Server.ConnectionAttempts - 1, logger.CurrentLogger);
        }

        /// <summary>
        /// Остановка
        /// </summary>
        public void Stop()
        {
            try
            {
                // Makes repeated calls, such as one from Send on graphic closing, return without
                // stopping anything again.
                if (isStopped)
                {
                    return;
                }
                isStopped = true;
                if (checker != null)
                {
                    checker.Changed -= CheckerOnChanged;
                }
                // Handlers are removed before the client stops so no callback reaches a disposed
                // client or view.
                UnsubscribeFromTcpClientEvents();
                tcpClient?.Stop();
                // Cancelling ends the watchdog's delay early; see the check after its wait.
                cancellationTokenSource?.Cancel();
                logger?.Info("[BusinessLogicService:Stop] TcpClient is stopped.");
            }
            catch (Exception ex)
            {
                // Errors during shutdown are logged and not rethrown, so callers of Stop and Send
                // never see them.
                logger?.Error(ex.ToString());
            }
            finally
            {
                (tcpClient as IDisposable)?.Dispose();
                cancellationTokenSource?.Dispose();
                (checker as IDisposable)?.Dispose();
            }
        }

        public void Send(LightningFront.CommonV2.Communication.Interfaces.Inputs.IInput input)
        {

            // A closing input does not reach the server; it shuts down the whole logic.
            if (input is Fries.Domain.Interfaces.Inputs.IGraphicClosing)
            {
                Stop();
                return;
            }
            logger.Info($"[LightningBussinesLogic:Send] UserAction {input.GetType().Name}.");
            // A null or empty result means the input has no server message, and nothing is sent.
            var userActionMessage = actions.GetUserAction(input);
            if (!string.IsNullOrEmpty(userActionMessage))
            {
                logger.Info($"[LightningBussinesLogic:Send] SendMessage {userActionMessage}.");
                // The returned task is not awaited, so Send returns before the message is written.
                tcpClient.SendMessageAsync(userActionMessage);
            }
        }
        private void Processing(string message)
        {
            view.Update(message);
        }
        #region Обработчики событий
        private void ServerDisconnectedEventHandler(object sender, ServerDisconnectedEventArgs e)
        {
            logger.Info("[LightningBusinessLogic:ServerDisconnectedEventHandler] Server is disconnected.");
            lock (lockObject)
            {
                // Only the flag changes; the connector's own attempts handle any reconnection.
                isTcpClientConnected = false;
            }
        }

        private void ServerConnectedEventHandler(object sender, ServerConnectedEventArgs e)
        {
            logger.Info("[LightningBusinessLogic:ServerConnectedEventHandler] Server is connected.");
            lock (lockObject)
            {
                isTcpClientConnected = true;
                // Under lockObject so the flag and the view's success state change together
                // relative to disconnect events.
                view.SetServerConnectionSuccess();

                // Goes through Send, so the initialization notice is translated by UserActions
                // like any user input.
                Send(new Inputs.GraphicInitialized());
            }
        }

        private void ServerConnectionFailedHandler(object sender, ServerConnectionFailedEventArgs e)
        {
            logger.Info($"[LightningBusinessLogic:ServerConnectionFailedHandler] Server connection attempt {e.AttemptNumber} failed: {e.Exception?.Message}.");
            // Passes the attempt number and the configured total, such as 2 of 3, for the view to
            // display.
            view.SetServerConnectionError(e.AttemptNumber, connectionAttempts, e.Exception?.Message);
        }

        private void MessageReceivedEventHandler(object sender, ServerMessageReceivedEventArgs e)
        {
            // The flag is checked without a lock; the Success transition itself runs under
            // checkerLocker.
            if (!connected)
            {
                connected = true;
                lock (checkerLocker)
                {
                    CheckerHelper.GetComponentDefinitionByStateId(checker, ComponentDefinitionStateId.ConnectionUI).Success();
                }
            }
            logger.Info("[LightningBusinessLogic:MessageReceivedEventHandler] Message is Received.\n" + e.Message);
            // Matches the operation name ignoring case with current culture; for example,
            // "terminalloadingstatus" is answered here and never reaches the view.
            if (e.Message.Equals(IdOperations.TerminalLoadingStatus.ToString(),
                    StringComparison.CurrentCultureIgnoreCase))
            {
                // The reply repeats the operation name, then a space, then the XML of the view's
                // terminal status.
                string userActionMessage = $"{IdOperations.TerminalLoadingStatus} {Brarovo.Common.Helpers.XmlSerializerHelper.Serialize(view.GetTerminalStatus())}";
                if (!string.IsNullOrEmpty(userActionMessage))
                {
                    // Blocks this handler until the reply has been sent.
                    tcpClient.SendMessageAsync(userActionMessage).Wait();
                    logger.Info($"[LightningBusinessLogic:Send] SendMessage for loading statuses {userActionMessage}.");
                }

                return;
            }
            // Any other message is handed to the view for display updates.
            Processing(e.Message);
        }

        #endregion

        #region подключение/отключение обработчиков событий к трубе

        /// <summary>
        /// Подключается к событиям канала связи.
        /// </summary>
        private void SubscribeToTcpClientEvents()
        {
            tcpClient.MessageReceivedEvent += MessageReceivedEventHandler;
            tcpClient.ServerConnectedEvent += ServerConnectedEventHandler;
            tcpClient.ServerDisconnectedEvent += ServerDisconnectedEventHandler;
            tcpClient.ServerConnectionFailedEvent += ServerConnectionFailedHandler;
        }

        /// <summary>
        /// Отключается от событий канала связи.
        /// </summary>
        private void UnsubscribeFromTcpClientEvents()
        {
            // Stop can run before any client exists, or after its creation failed, so a missing
            // client is skipped.
            if (tcpClient == null)
                return;
            tcpClient.MessageReceivedEvent -= MessageReceivedEventHandler;
            tcpClient.ServerConnectedEvent -= ServerConnectedEventHandler;
            tcpClient.ServerDisconnectedEvent -= ServerDisconnectedEventHandler;
            tcpClient.ServerConnectionFailedEvent -= ServerConnectionFailedHandler;
        }
        #endregion


    }

}
