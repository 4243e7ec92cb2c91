/*
 * Runs the plugin. It builds the status checkers, the sales plan and kitchen order services, a TCP
 * server for screens, a UDP sync channel to other terminals and a remote control client, then
 * starts them all. Timers, services and screens mostly just post messages to a blocking queue, and
 * a single long-running worker takes them in order, so plan updates, view sends and screen
 * commands never overlap. Each view send serializes a monitor view and an orders view to XML for
 * every connected screen. Status views go out when a screen connects and whenever a checker
 * changes. Dispose closes the queue first, then stops the worker, the timers and the channels.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Brarovo.Common.Helpers;
using Brarovo.Front.Api.IxleMex.Common;
using Brarovo.Front.Api.IxleMex.Common.Interfaces;
using Brarovo.Front.Api.IxleMex.Common.LoadingStatus.Helpers;
using Brarovo.Front.Api.IxleMex.Common.LoadingStatus.Interfaces;
using Brarovo.Front.Api.IxleMex.Common.Models;
using Brarovo.Front.Api.IxleMex.Domain.Contracts;
using Brarovo.Front.Api.IxleMex.Domain.Enums;
using Brarovo.Front.Api.IxleMex.Domain.Helpers;
using Brarovo.Front.Api.IxleMex.Domain.Models;
using Brarovo.Front.Api.IxleMex.Domain.Services;
using Brarovo.Front.Api.IxleMex.LoadingStatus;
using Brarovo.Front.Api.RemoteControl.Client;
using Brarovo.Front.Api.RemoteControl.Models;
using Brarovo.MessageChannel.Tcp.Server.EventArguments;
using Brarovo.MessageChannel.Tcp.Server.Server;
using Brarovo.Synchronizer;
using Brarovo.Synchronizer.Enums;
using Brarovo.Synchronizer.EventArguments;
using Brarovo.Synchronizer.Models;
using LoadingStatus.Checker;

namespace Brarovo.Front.Api.IxleMex.Pipeline
{
    /// <summary>
    /// Сердце плагина: проверки, план продаж, заказы, сервер экранов, синхронизация терминалов и удалённое управление.
    /// Все сообщения обрабатывает один рабочий поток.
    /// </summary>
    public class MessageProcessor : IDisposable
    {
        private const int ViewUpdatePeriodSeconds = 5;
        private readonly IErrorParser errorParser;
        private readonly FriesPluginConfig config;
        private readonly IFriesLogger logger = new FriesLogger("IxleMexPlugin");
        /// <summary>
        /// Only Work consumes this queue; the producers are event handlers and timers running on
        /// other threads.
        /// </summary>
        private readonly BlockingCollection<IMessage> messages = new BlockingCollection<IMessage>();
        private readonly CancellationTokenSource cancellation = new CancellationTokenSource();
        private readonly IComponentChecker<IComponentDefinitionState> settingsChecker;
        private readonly IComponentChecker<IComponentDefinitionState> pluginChecker;
        private readonly StorageService storage;
        private readonly FriesCalculatedService friesService;
        private readonly IKitchenOrdersService kitchenOrdersService;
        private readonly TcpServer tcpServer;
        private readonly DataSyncManager dataSyncManager;
        private readonly RemoteClient remoteClient;
        private readonly TimerEventProvider planTimer;
        private readonly TimerEventProvider viewTimer;
        /// <summary>
        /// Connected screen ids. Only the keys are used, so the dictionary serves as a concurrent
        /// set.
        /// </summary>
        private readonly ConcurrentDictionary<string, bool> clients = new ConcurrentDictionary<string, bool>();
        /// <summary>
        /// The latest loading status each screen sent back; it is cleared at the start of every
        /// status request.
        /// </summary>
        private readonly ConcurrentDictionary<string, PluginStatus> screenStatuses = new ConcurrentDictionary<string, PluginStatus>();
        /// <summary>
        /// planTries counts consecutive failed plan loads, and planError holds the text shown on
        /// screens; a successful load resets both.
        /// </summary>
        private int planTries;
        private string planError;
        /// <summary>
        /// Error about old kitchen orders, kept until a screen sends HideOldOrdersError. It is
        /// written by the orders service event and read by the worker.
        /// </summary>
        private ErrorThatCanBeClose oldOrdersError;

        public MessageProcessor(IErrorParser errorParser, FriesPluginConfig config, IEventViewerHelper eventViewerHelper, int moduleId)
        {
            this.errorParser = errorParser;
            this.config = config;
            settingsChecker = LoadingStatusConfiguration.BuildSettingsChecker(config, logger, eventViewerHelper, errorParser);
            pluginChecker = LoadingStatusConfiguration.BuildPluginChecker(config, logger, eventViewerHelper, errorParser);
            settingsChecker.Changed += CheckerChanged;
            pluginChecker.Changed += CheckerChanged;
            // Without StorageDbName no storage is created, and friesService receives null for it;
            // Dispose handles that case.
            if (!string.IsNullOrWhiteSpace(config.PluginSettings.StorageDbName))
                storage = new StorageService(config.FriesDbAbsolutePath, config.PluginSettings.TerminalCode);
            friesService = new FriesCalculatedService(pluginChecker, logger, config, new IikoWebDataService(config, logger), storage, errorParser, eventViewerHelper);

            kitchenOrdersService = new KitchenOrdersService(pluginChecker, logger, eventViewerHelper, config);
            kitchenOrdersService.KitchenOrdersChanged += () => Enqueue(new ViewUpdateMessage());
            kitchenOrdersService.KitchenOrdersErrorEvent += KitchenOrdersError;

            var nlog = NLog.LogManager.GetLogger("IxleMexPlugin.Tcp");
            tcpServer = new TcpServer(config.PluginInteraction.FirstIpOctet, config.PluginInteraction.TcpPortNumber, nlog);
            tcpServer.ClientConnectedEvent += ClientConnected;
            // A disconnected screen is dropped at once, so later sends and status waits skip it.
            tcpServer.ClientDisconnectedEvent += (s, e) => clients.TryRemove(e.ClientId, out _);
            tcpServer.MessageReceivedEvent += ClientMessageReceived;

            // An empty send address means the limited broadcast address 255.255.255.255. A
            // non-empty address must parse as an IP address, or construction fails.
            dataSyncManager = new DataSyncManager(config.PluginInteraction.UdpPortNumber, NLog.LogManager.GetLogger("IxleMexPlugin.Sync"),
                IPAddress.Parse(string.IsNullOrWhiteSpace(config.PluginInteraction.UdpSendAddress) ? IPAddress.Broadcast.ToString() : config.PluginInteraction.UdpSendAddress));
            dataSyncManager.PackageReceived += PackageReceived;

            remoteClient = new RemoteClient(PluginType.Fri);
            remoteClient.RegisterOperations(new RemoteOperationsProvider(PluginContext.Operations, config, logger, moduleId, GetTerminalLoadingStatusAsync));

            planTimer = new TimerEventProvider(PlanPeriodSeconds, () => Enqueue(new GetAndUpdatePlanMessage()));
            viewTimer = new TimerEventProvider(ViewUpdatePeriodSeconds, () => Enqueue(new ViewUpdateMessage()));

            // The worker starts before the message sources do. The initial plan load is queued
            // before the timers start, so no timer tick can get ahead of it in the queue.
            Task.Factory.StartNew(Work, TaskCreationOptions.LongRunning);
            settingsChecker.StartProcessing();
            pluginChecker.StartProcessing();
            tcpServer.Start();
            dataSyncManager.StartListening();
            // Activation runs on the thread pool, so the constructor does not wait for it.
            Task.Run(() => kitchenOrdersService.Activate());
            messages.Add(new GetAndUpdatePlanMessage());
            planTimer.Start();
            viewTimer.Start();
            logger.Info($"[{nameof(MessageProcessor)}] started: TCP {config.PluginInteraction.FirstIpOctet}.x:{config.PluginInteraction.TcpPortNumber}, UDP {config.PluginInteraction.UdpPortNumber}.");
        }

        /// <summary>
        /// Turns GetPastOrdersTimer minutes into seconds, with a floor of one minute: 0 or -3 give
        /// 60, and 5 gives 300.
        /// </summary>
        private int PlanPeriodSeconds => Math.Max(1, config.PluginSettings.GetPastOrdersTimer) * 60;

        private int Enqueue(IMessage message)
        {
            try
            {
                messages.Add(message);
            }
            catch (InvalidOperationException)
            {
                // Dispose has completed adding: an event that fires meanwhile is not handled
            }
            // Returns the queue length after adding; the callers shown here ignore it.
            return messages.Count;
        }

        private void Work()
        {
            // When Dispose cancels the token, Take throws OperationCanceledException and the
            // worker returns. Any other exception is logged, and the loop goes on with the next
            // message.
            while (!cancellation.IsCancellationRequested)
            {
                try
                {
                    switch (messages.Take(cancellation.Token))
                    {
                        // A plan load is followed by a view send, so screens see the new plan at
                        // once.
                        case GetAndUpdatePlanMessage _:
                            UpdatePlan();
                            SendViews();
                            break;
                        case ViewUpdateMessage _:
                            SendViews();
                            break;
                        case UserInputMessage input:
                            HandleUserInput(input.Input);
                            break;
                    }
                }
                catch (OperationCanceledException)
                {
                    return;
                }
                catch (Exception e)
                {
                    logger.Error($"[{nameof(MessageProcessor)}] message handling failed: {e}");
                }
            }
        }

        private void UpdatePlan()
        {
            try
            {
                friesService.UpdateIikoSalesPlan();
                // A success resets the retry count and the error, and puts the timer back on the
                // normal period.
                planTries = 0;
                planError = null;
                planTimer.ChangePeriod(PlanPeriodSeconds);
            }
            catch (Exception e)
            {
                planTries++;
                var maxTries = config.ExceptionSettings.MaxRetryGetDataFromIiko;
                // A MaxRetryGetDataFromIiko of 0 means no limit. With 3, failures one and two
                // retry after RetryPause. From the third failure on, the timer falls back to the
                // normal period.
                var retriesEnd = maxTries != 0 && planTries >= maxTries;
                var pause = friesService.RetryPause;
                // No error is shown while a cached plan is set. Otherwise the text joins the
                // empty-data message with the retry line.
                planError = friesService.CachedSalesPlanIsSet
                    ? null
                    : string.Join(Environment.NewLine, errorParser.GetInternalErrorText(Constants.ErrorsNames.EmptyData, pause.ToString()),
                        errorParser.GetRetryText(planTries, maxTries, retriesEnd));
                planTimer.ChangePeriod(retriesEnd ? PlanPeriodSeconds : pause);
                logger.Warn($"[{nameof(MessageProcessor)}] sales plan update {planTries} failed: {e.Message}");
            }
        }

        private void SendViews()
        {
            // With no screens connected, nothing is built or sent.
            if (clients.IsEmpty) return;
            var monitor = friesService.GetFriesMonitorView(DateTime.Now);
            // The plan error state is copied into the monitor view on every send, so screens clear
            // the error as soon as planError becomes null.
            monitor.Error = planError != null;
            monitor.ErrorMessage = planError;
            monitor.TryCount = planTries;
            monitor.MaxAttempts = config.ExceptionSettings.MaxRetryGetDataFromIiko;
            var orders = kitchenOrdersService.GetFriesOrdersView();
            orders.ErrorThatCanBeClose = oldOrdersError;
            // Every screen gets the same two XML messages, the monitor view first and then the
            // orders view.
            SendToScreens(XmlSerializerHelper.Serialize(monitor));
            SendToScreens(XmlSerializerHelper.Serialize(orders));
        }

        private void HandleUserInput(string input)
        {
            // The command is the first space-separated word of the input. A null input fails to
            // parse and is logged as an unknown command.
            var command = input?.Split(' ')[0];
            if (!Enum.TryParse<IdOperations>(command, out var operation))
            {
                logger.Warn($"[{nameof(MessageProcessor)}] unknown command from a screen: {input}");
                return;
            }
            switch (operation)
            {
                case IdOperations.SwitchMenu:
                    // Interval and fader changes are sent to other terminals only when the service
                    // reports a change; the other terminals apply them in PackageReceived.
                    if (friesService.SetNextServicePlan(DateTime.Now))
                        SendPackage(DataType.CurentInterval, friesService.CurrentServiceInterval.Index.ToString(CultureInfo.InvariantCulture));
                    break;
                case IdOperations.IncrementVisitors:
                    if (friesService.IcreaseVisitors())
                        SendPackage(DataType.FaderValue, friesService.CurrentFader.ToString(CultureInfo.InvariantCulture));
                    break;
                case IdOperations.DecrementVisitors:
                    if (friesService.DecreaseVisitors())
                        SendPackage(DataType.FaderValue, friesService.CurrentFader.ToString(CultureInfo.InvariantCulture));
                    break;
                case IdOperations.ServeCurrent:
                    var bump = UserMessageFilter.GetBumpCommand(input, PluginContext.Log);
                    // An unreadable bump command returns without sending views.
                    if (bump == null) return;
                    kitchenOrdersService.BumpOrder(bump.Item2);
                    break;
                case IdOperations.HideOldOrdersError:
                    oldOrdersError = null;
                    break;
            }
            // Each recognized command ends with a fresh view send to all screens.
            SendViews();
        }

        private void SendPackage(DataType type, string data)
        {
            dataSyncManager.SendPackage(new Package { SenderName = config.PluginSettings.TerminalCode, DataType = type, Data = data });
        }

        /// <summary>
        /// Applies a value received from another terminal directly to friesService rather than
        /// through the queue, then queues a view update. Other package types, or data that does not
        /// parse, are ignored.
        /// </summary>
        private void PackageReceived(object sender, PackageReceivedEventArgs e)
        {
            var package = e.Package;
            logger.Info($"[{nameof(MessageProcessor)}] {package.DataType} = {package.Data} from {package.SenderName} ({package.SenderIp}).");
            // The fader is parsed with the invariant culture, the same way SendPackage formats it,
            // for example 12.5.
            if (package.DataType == DataType.FaderValue && decimal.TryParse(package.Data, NumberStyles.Number, CultureInfo.InvariantCulture, out var fader))
                friesService.SetFader(fader);
            else if (package.DataType == DataType.CurentInterval && int.TryParse(package.Data, out var index))
                friesService.SetServicePlan(index);
            else
                return;
            Enqueue(new ViewUpdateMessage());
        }

        private void KitchenOrdersError(object sender, string message)
        {
            logger.Error($"[{nameof(MessageProcessor)}] {message}");
            // The error stays until a screen hides it; a newer error replaces it.
            oldOrdersError = new ErrorThatCanBeClose
            {
                IsErrorExists = true,
                IsOldOrdersError = true,
                ErrorMessage = errorParser.GetInternalErrorText(Constants.ErrorsNames.ParsingOldOrdersError)
            };
            Enqueue(new ViewUpdateMessage());
        }

        private void ClientConnected(object sender, ClientConnectedEventArgs e)
        {
            // The screen is registered first, so later checker changes reach it too. The full
            // views come from the worker shortly after.
            clients[e.ClientId] = true;
            SendStatus(e.ClientId);
            Enqueue(new ViewUpdateMessage());
        }

        private void ClientMessageReceived(object sender, ClientMessageReceivedEventArgs e)
        {
            var message = e.Message ?? string.Empty;
            // A screen's status reply is the TerminalLoadingStatus command name, a space and
            // PluginStatus XML. The bare command name, without that payload, is the request sent
            // by GetTerminalLoadingStatusAsync.
            var statusPrefix = IdOperations.TerminalLoadingStatus + " ";
            if (message.StartsWith(statusPrefix, StringComparison.Ordinal))
            {
                var status = XmlSerializerHelper.Deserialize<PluginStatus>(message.Substring(statusPrefix.Length));
                // Unreadable XML deserializes to null and is dropped, so that screen still counts
                // as not having answered.
                if (status != null)
                    screenStatuses[e.ClientId] = status;
                return;
            }
            // Anything else is treated as a screen command and handled by the worker.
            Enqueue(new UserInputMessage { Input = message });
        }

        /// <summary>
        /// Combines the settings states and the plugin states into one PluginStatus.
        /// </summary>
        private PluginStatus GetPluginStatus()
            => ComponentDefinitionStateHelper.FillPluginStatus(settingsChecker.ComponentStates.Concat(pluginChecker.ComponentStates).ToArray());

        private void CheckerChanged(IComponentChecker<IComponentDefinitionState> checker)
        {
            // Runs on whichever thread changed a component and sends status views right away,
            // outside the queue.
            foreach (var clientId in clients.Keys)
                SendStatus(clientId);
        }

        private void SendStatus(string clientId)
        {
            SendToScreen(clientId, XmlSerializerHelper.Serialize(new StatusMonitorView { PluginStatus = GetPluginStatus() }));
        }

        private void SendToScreens(string message)
        {
            foreach (var clientId in clients.Keys)
                SendToScreen(clientId, message);
        }

        /// <summary>
        /// A failed send to one screen is logged and does not stop the sends to the others.
        /// </summary>
        private void SendToScreen(string clientId, string message)
        {
            try
            {
                tcpServer.SendMessage(clientId, message);
            }
            catch (Exception e)
            {
                logger.Warn($"[{nameof(MessageProcessor)}] sending to screen {clientId} failed: {e.Message}");
            }
        }

        /// <summary>
        /// Статусы загрузки плагина и его экранов (JSON): экраны спрашиваются командой TerminalLoadingStatus, ответы ждутся timeout секунд.
        /// </summary>
        public async Task<string> GetTerminalLoadingStatusAsync(int timeout)
        {
            // Clearing first means replies left from an earlier request are not counted.
            screenStatuses.Clear();
            var asked = clients.Keys.ToList();
            foreach (var clientId in asked)
                SendToScreen(clientId, IdOperations.TerminalLoadingStatus.ToString());
            var deadline = DateTime.Now.AddSeconds(timeout);
            // Polls every 100 ms until each asked screen has answered or disconnected, or the
            // timeout passes. For example, timeout 3 with one silent screen waits about 3 seconds.
            while (DateTime.Now < deadline && asked.Any(id => clients.ContainsKey(id) && !screenStatuses.ContainsKey(id)))
                await Task.Delay(100).ConfigureAwait(false);
            var pluginStatus = GetPluginStatus();
            var result = new List<TerminalLoadingStatus>(pluginStatus.GetTerminalLoadingStatus());
            // экран отвечает и статусами плагина, какими их получил: от экрана берутся только его собственные
            foreach (var status in screenStatuses.Values)
                result.AddRange(new PluginStatus { ComponentStatuses = status.ComponentStatuses.Where(c => pluginStatus.ComponentStatuses.All(p => p.Id != c.Id)).ToArray() }.GetTerminalLoadingStatus());
            return SerializeHelper.Serialize(result);
        }

        public void Dispose()
        {
            // CompleteAdding comes first, so late events fail quietly in Enqueue. Cancelling then
            // ends Take in the worker. The timers and channels are stopped after that.
            messages.CompleteAdding();
            cancellation.Cancel();
            planTimer.Dispose();
            viewTimer.Dispose();
            // Unsubscribing before the server stops keeps status changes from sending through it.
            settingsChecker.Changed -= CheckerChanged;
            pluginChecker.Changed -= CheckerChanged;
            tcpServer.Stop();
            dataSyncManager.Dispose();
            remoteClient.Dispose();
            kitchenOrdersService.Dispose();
            // storage is null when no database name was configured.
            storage?.Dispose();
            (settingsChecker as IDisposable)?.Dispose();
            (pluginChecker as IDisposable)?.Dispose();
        }
    }
}
