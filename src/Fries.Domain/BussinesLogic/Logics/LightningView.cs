/*
 * Keeps one cached window model, fills it from XML messages and component-checker notifications,
 * and hands it to the view callback given to the constructor. Update picks one of three message
 * kinds by substring match and deserializes it. It merges the result into the cached window and
 * decides which of the two error sources, orders or monitor, is displayed. InternalViewUpdate then
 * folds the loading status into the window and invokes the callback. Connection error and success
 * calls and HideOldOrdersError edit the same window, and these mutators, like the checker handler,
 * serialize on one lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brarovo.Common;
using Fries.Domain.BussinesLogic.Entities;
using Fries.Domain.BussinesLogic.Helpers;
using Fries.Domain.Interfaces;
using Brarovo.Front.Api.IxleMex.Common.LoadingStatus.Interfaces;
using LoadingStatus.Checker;
using LoadingStatus.Helpers.Enums;
using Brarovo.Front.Api.IxleMex.Common.Models;
using LightningFront.CommonV2.Communication.Interfaces;
using LightningFront.CommonV2.Communication.Interfaces.Window;
using Brarovo.Common.Helpers;
using Brarovo.Front.Api.IxleMex.Common;
using Brarovo.Front.Api.IxleMex.Common.Interfaces;
using Brarovo.Front.Api.IxleMex.Common.LoadingStatus.Helpers;
using ComponentStatus = Brarovo.Front.Api.IxleMex.Common.Models.ComponentStatus;
using Error = Fries.Domain.BussinesLogic.Entities.Error;
using FriesLevel = Fries.Domain.BussinesLogic.Entities.FriesLevel;
using IAgent = LightningFront.CommonV2.Communication.Interfaces.IAgent;
using NLog;
using Order = Fries.Domain.BussinesLogic.Entities.Order;
using OrderCell = Brarovo.Front.Api.IxleMex.Common.Models.OrderCell;
using PluginStatus = Brarovo.Front.Api.IxleMex.Common.Models.PluginStatus;
using Position = Fries.Domain.BussinesLogic.Entities.Position;

namespace Fries.Domain.BussinesLogic.Logics
{
    public class LightningView
    {
        private NLog.Logger log;
        private IWindow window;
        private IModalWindow modal;
        private readonly IEventViewerHelper eventViewerHelper;
        private readonly IConfigs config;
        private IComponentChecker<IComponentDefinitionState> checker;        
        private PluginStatus pluginStatus;
        private PluginStatus frontStatus;
        /// <summary>
        /// Latest error reported by the orders messages and by the monitor messages, kept apart so
        /// one source recovering does not hide the other's failure.
        /// </summary>
        private Error ErrorOrders;
        private Error ErrorMonitor;
        /// <summary>
        /// The error actually shown: whichever source began failing first while it keeps failing,
        /// falling back to the other source once it recovers.
        /// </summary>
        private Error FirstError;        
        private readonly IErrorParser errorParser;

        /// <summary>
        /// Set when a closable error with a timer is shown; HideOldOrdersError does nothing unless
        /// this is true.
        /// </summary>
        private bool isShowingOldOrdersError;
        private bool needShowOldOrdersError;

        /// <summary>
        /// Receives the window and modal on every refresh; modal is only ever assigned null in this
        /// class.
        /// </summary>
        private event IAgent.AgentEventHandler ViewAction;

        /// <summary>
        /// True only when both status sets are present, non-empty and every component is Success or
        /// Warning; a single component in any other state, or an empty array, keeps the loading
        /// panel visible.
        /// </summary>
        private bool LoadingStatusIsSuccess => pluginStatus != null && frontStatus != null &&
                                               pluginStatus.ComponentStatuses.Length > 0 &&
                                               pluginStatus.ComponentStatuses.All(s => s.Status == Status.Success || s.Status == Status.Warning) &&
                                               frontStatus.ComponentStatuses.Length > 0 &&
                                               frontStatus.ComponentStatuses.All(s => s.Status == Status.Success || s.Status == Status.Warning);

        readonly object locker = new object();
        
        /// <summary>
        /// The window starts null and is created on the first refresh or message; subscribing to
        /// Changed here means checker events can arrive as soon as construction finishes.
        /// </summary>
        public LightningView(IComponentChecker<IComponentDefinitionState> checker, IAgent.AgentEventHandler action, IEventViewerHelper eventViewerHelper, IConfigs config, IErrorParser errorParser)
        {
            this.checker = checker;
            ViewAction = action;
            this.window = null;
            this.modal = null;
            log = LogManager.GetLogger("LightningFront");
            this.eventViewerHelper = eventViewerHelper;
            this.config = config;
            this.checker.Changed += Checker_Changed;
            this.errorParser = errorParser;
        }

        /// <summary>
        /// Rebuilds the front status from the checker's current component states and pushes a
        /// refresh, under the same lock as Update.
        /// </summary>
        void Checker_Changed(IComponentChecker<IComponentDefinitionState> sender)
        {
            lock (locker)
            {
                frontStatus = ComponentDefinitionStateHelper.FillPluginStatus(sender.ComponentStates.ToArray());
                InternalViewUpdate();
            }
        }

        /// <summary>
        /// Callers already hold the lock. FillPluginStatus runs first so the window is non-null and
        /// its loading status is current before the callback sees it. The log shows only the
        /// millisecond part of the clock, a value from 0 to 999.
        /// </summary>
        void InternalViewUpdate()
        {
            log.Info("Before ViewAction: " + DateTime.Now.Millisecond);
            FillPluginStatus();
            ViewAction(window, modal);
            log.Info("After ViewAction: " + DateTime.Now.Millisecond);
        }

        /// <summary>
        /// An empty or whitespace message just re-pushes the current window. Otherwise the first
        /// matching name wins, so a message containing both names is handled as the earlier kind; a
        /// message matching none still reaches the error assignment and refresh.
        /// </summary>
        public void Update(string message)
        {
            lock (locker)
            {
                if (string.IsNullOrWhiteSpace(message))
                {
                    InternalViewUpdate();
                    return;
                }
                Window win = new Window();

                if (message.Contains("StatusMonitorView"))
                {
                    // Once loading has succeeded, further status monitor messages are ignored and
                    // no refresh is pushed, so the stored plugin status stays as it was at
                    // success.
                    if (LoadingStatusIsSuccess)
                        return;
                    var pm = XmlSerializerHelper.Deserialize<StatusMonitorView>(message);
                    if (pm == null)
                        return;
                    pluginStatus = pm.PluginStatus;
                }

                else if (message.Contains("FriesMonitorView"))
                {
                    var fm = XmlSerializerHelper.Deserialize<FriesMonitorView>(message);
                    if (fm == null)
                        return;
                    
                    win.Error.ErrorMessage = fm.ErrorMessage;
                    win.Error.TryCount = fm.TryCount;
                    win.Error.MaxAttempts = fm.MaxAttempts;
                    win.Error.HasError = fm.Error;                    
                    win.FriesLevels = FillFriesLevels(fm).ToArray();
                    win.CookingLevel = FillCookingLevel(fm);                    
                    FillTimeIntervals(fm, win);
                    win.ShowWarning = fm.ShowWarning;
                    win.WarningMessage = fm.WarningMessage;

                    // Example: orders fail first, so FirstError is the orders error; then the
                    // monitor fails, and since FirstError is not the monitor error it stays on
                    // orders. When the monitor later recovers, FirstError is reset to ErrorOrders.
                    if (win.Error.HasError)
                    {
                        // Comparing against the stored monitor error lets a repeated monitor
                        // failure replace the displayed error with its newer message while the
                        // monitor is the source shown.
                        if (FirstError == ErrorMonitor || FirstError is null)
                            FirstError = win.Error;
                        ErrorMonitor = win.Error;
                    }
                    else
                    {
                        FirstError = ErrorOrders;
                        ErrorMonitor = null;
                    }

                    // The first message adopts the freshly built window; later ones copy only this
                    // message kind's fields onto the existing window, so the orders data set by
                    // the other message kind is kept.
                    if (window is null)
                    {
                        win.Error.IsErrorOrders = FirstError != null && FirstError == ErrorOrders;
                        win.Error.IsErrorMonitor = FirstError != null && FirstError == ErrorMonitor;
                        window = win;
                    }
                    else
                        if (window is Window oldWin)
                        {    
                            oldWin.Error.IsErrorOrders = FirstError != null && FirstError == ErrorOrders;
                            oldWin.Error.IsErrorMonitor = FirstError != null && FirstError == ErrorMonitor;                            
                            oldWin.FriesLevels = win.FriesLevels;                            
                            oldWin.CookingLevel = win.CookingLevel;
                            oldWin.PrevHourIntervals = win.PrevHourIntervals;
                            oldWin.NextHourIntervals = win.NextHourIntervals;
                            oldWin.CurrentInterval = win.CurrentInterval;
                            oldWin.ShowWarning = win.ShowWarning;
                            oldWin.WarningMessage = win.WarningMessage;
                        }                                          
                }

                else if (message.Contains("FriesOrdersView"))
                {
                    var fo = XmlSerializerHelper.Deserialize<FriesOrdersView>(message);
                    if (fo == null)
                        return;
                    
                    win.Error.ErrorMessage = fo.ErrorMessage;
                    win.Error.TryCount = fo.TryCount;
                    win.Error.HasError = fo.Error;
                    win.Error.MaxAttempts = fo.MaxAttempts;
                    win.ShowWarning = fo.ShowWarning;
                    win.WarningMessage = fo.WarningMessage;                    
                    win.Orders = FillOrders(fo).ToArray();                    
                    win.TotalPositions = FillTotalPositions(fo).ToArray();

                    // Same rule as the monitor branch with the roles swapped: the orders error
                    // becomes the displayed one only if nothing is shown or orders already was.
                    if (win.Error.HasError)
                    {
                        if (FirstError == ErrorOrders || FirstError is null)
                            FirstError = win.Error;
                        ErrorOrders = win.Error;
                    }
                    else
                    {
                        FirstError = ErrorMonitor;
                        ErrorOrders = null;
                    }                    

                    if (window is null)
                    {
                        win.Error.IsErrorOrders = FirstError != null && FirstError == ErrorOrders;
                        win.Error.IsErrorMonitor = FirstError != null && FirstError == ErrorMonitor;
                        window = win;
                    }
                    else
                       if (window is Window oldWin)
                    {                       
                        oldWin.Error.IsErrorOrders = FirstError != null && FirstError == ErrorOrders;
                        oldWin.Error.IsErrorMonitor = FirstError != null && FirstError == ErrorMonitor;
                        oldWin.Orders = win.Orders;
                        oldWin.TotalPositions = win.TotalPositions;
                        oldWin.ShowWarning = win.ShowWarning;
                        oldWin.WarningMessage = win.WarningMessage;
                       
                        // The closable timed error is applied only when a window already exists;
                        // it stays visible until HideOldOrdersError clears it.
                        if (fo.ErrorThatCanBeClose?.IsErrorExists == true)
                        {
                            oldWin.ShowingErrorWithTimer = true;
                            oldWin.MessageErrorWithTimer = fo.ErrorThatCanBeClose?.ErrorMessage;
                            oldWin.ShowingOldOrdersError = fo.ErrorThatCanBeClose?.IsOldOrdersError == true;
                            oldWin.HidingErrorWithTimer = false;

                            isShowingOldOrdersError = true;
                            needShowOldOrdersError = true;
                        }
                    }                    
                }
                
                // The displayed error is always FirstError, or an empty Error when neither source
                // is failing, which replaces whatever error the window held before.
                if (window is Window lastWindow)
                {
                    lastWindow.Error = FirstError ?? new Error();
                }
            
                InternalViewUpdate();
            }
        }

        /// <summary>
        /// Acts only after loading has succeeded; before that the call is ignored. The whole window
        /// is replaced by one holding just this error, and later Update messages copy their data
        /// back onto it.
        /// </summary>
        public void SetServerConnectionError(int attemptNumber, int connectionAttempts, string message)
        {
            lock (locker)
            {
                if (LoadingStatusIsSuccess)
                {
                    Window error = new Window();
                    error.Error.HasError = true;
                    error.Error.MaxAttempts = connectionAttempts;
                    error.Error.ErrorMessage = errorParser.GetInternalErrorText("ConnectionRefused");
                    // A zero attempt limit never counts as exhausted. Example: attempt 3 of 3
                    // gives TryCount -1 and writes the event log; attempt 2 of 3, or any attempt
                    // with a limit of 0, stores the attempt number.
                    if (connectionAttempts != 0 && attemptNumber >= connectionAttempts)
                    {
                        error.Error.TryCount = -1;
                        eventViewerHelper?.WriteError(error.Error.ErrorMessage);
                    }
                    else
                    {
                        error.Error.TryCount = attemptNumber;
                    }
                    window = error;
                    InternalViewUpdate();
                }
            }
        }

        /// <summary>
        /// Clears the window's error but pushes no refresh, so the view shows the change only on
        /// the next update.
        /// </summary>
        public void SetServerConnectionSuccess()
        {
            lock (locker)
            {
                var win = window as Window;
                if (win != null)
                {
                    win.Error = new Error();
                }
            }
            
        }

        /// <summary>
        /// Creates the window on first use. While loading is incomplete, the front statuses are
        /// placed first and the plugin statuses are appended after them; after success the status
        /// block is removed so the view leaves the loading state.
        /// </summary>
        void FillPluginStatus()
        {
            if (window is null) window = new Window();

            if (window is Window win)
            {
                if (!LoadingStatusIsSuccess)
                {
                    win.PluginStatus = LoadingSatusDataHelper.FillPluginStatus(frontStatus);
                    win.PluginStatus.ComponentStatuses.AddRange(LoadingSatusDataHelper.FillPluginStatus(pluginStatus).ComponentStatuses);
                }
                else
                {
                    if(win.PluginStatus != null)
                        win.PluginStatus = null;
                }
            }
        }


        /// <summary>
        /// A null order list yields an empty result and null product entries are skipped.
        /// SetMultiParam receives the list built so far, so each order's group links depend only on
        /// the orders before it in input order.
        /// </summary>
        List<Order> FillOrders(FriesOrdersView model)
        {
            List<Order> result = new List<Order>();
            if (model.CurrentOrders is null)
                return result;
            foreach (var ord in model.CurrentOrders)
            {
                Order order = new Order
                {
                    Id = ord.Id,
                    Number = ord.Number,
                    DataCashNumber = ord.DataCashNumber,
                    OrderTime = ord.HeaderInfoTime,
                    OrderStatus = ord.OrderStatus,
                    ExternalNumber = ord.ExternalNumber,
                    CloseDateTime = ord.CloseDateTime,
                    CloseDateTimePriority = ord.CloseDateTimePriority,
                    SpecialPrefix = ord.SpecialPrefix
                };

                List<Position> positions = new List<Position>();
                foreach (var order_position in ord.ProductInfos)
                {
                    if (order_position is null) continue;
                    positions.Add(new Position { Count = order_position.Amount, Modifier = order_position.ModifierName, Name = order_position.Name });
                }
                order.IsCarOrder = ord.IsCarOrder;
                order.IsMobileOrder = ord.IsMobileOrder;
                order.Positions = positions.ToArray();
                SetMultiParam(order, ord, result, model.CurrentOrders);

                result.Add(order);
            }

            return result;
        }

        /// <summary>
        /// Field-by-field copy of each level; a null level list gives an empty result.
        /// </summary>
        List<FriesLevel> FillFriesLevels(FriesMonitorView model)
        {
            List<FriesLevel> result = new List<FriesLevel>();
            if (model.FriesLevels is null) return result;
            foreach (var lev in model.FriesLevels)
            {
                result.Add(new FriesLevel
                {
                    Id = lev.Id,
                    Name = lev.Name,
                    MaxVal = lev.MaxVal,
                    MinVal = lev.MinVal,
                    TextColor = lev.TextColor,
                    BgColor = lev.BgColor
                });
            }

            return result;
        }

        /// <summary>
        /// Copies the overall product totals into positions; a null list gives an empty result.
        /// </summary>
        List<Position> FillTotalPositions(FriesOrdersView model)
        {
            List<Position> TotalPositions = new List<Position>();

            if (model.TotalProductInfos is null) return TotalPositions;

            foreach (var item in model.TotalProductInfos)
            {
                TotalPositions.Add(new Position { Name = item.Name, Modifier = item.ModifierName, Count = item.Amount });
            }

            return TotalPositions;
        }

        /// <summary>
        /// Each interval list is copied from the model when present; when the model's list is null
        /// the window keeps its current list, made empty if it had none. CurrentInterval is copied
        /// as is, null included.
        /// </summary>
        void FillTimeIntervals(FriesMonitorView model, Window w)
        { 
            w.PrevHourIntervals ??= new List<TimeIntervalCell>();
            w.PrevHourIntervals = model.PrevHourIntervals?.ToList() ?? w.PrevHourIntervals;

            w.NextHourIntervals ??= new List<TimeIntervalCell>();
            w.NextHourIntervals = model.NextHourIntervals?.ToList() ?? w.NextHourIntervals;
            
            w.CurrentInterval = model.CurrentInterval;
        }

        /// <summary>
        /// Returns null when the model has no basket data, leaving the window's cooking level
        /// unset; DegreePrepared is cast to int.
        /// </summary>
        CookingLevel FillCookingLevel(FriesMonitorView model)
        {
            if (model.BasketsLevels is null) return null;
            return new CookingLevel
            {
                BasketsQuantity = model.BasketsLevels.BasketsQuantity,
                DegreePrepared = (int)model.BasketsLevels.DegreePrepared
            };
        }

        /// <summary>
        /// Sets the group link flags for one order, given the orders already built. Example in
        /// input order: owner A (Id 1) then members B (10:00) and C (10:05) with GroupId 1. A has a
        /// member, so it links right. For B the owner is present, it links left, and C is later in
        /// time and not yet built, so it links right too. C is the last input order, so it links
        /// left only.
        /// </summary>
        private static void SetMultiParam(Order order, OrderCell currentOrder, List<Order> orders, List<OrderCell> currentOrders)
        {            
            // Only whether such an order exists is used, as a shortcut before scanning the whole
            // list for group owners.
            var lastOrder = orders.LastOrDefault(ord => ord.MultiOrderToRight)?.Id;            

            if (!lastOrder.HasValue)
            {                
                if (!currentOrders.Any(ord => ord.IsOwnerGroup))                
                    return;                
            }

            // Orders that are neither owners nor members of a group whose owner is in the list get
            // no links.
            if (!currentOrder.IsOwnerGroup && !currentOrders.Any(ord => ord.Id == currentOrder.GroupId && ord.IsOwnerGroup))            
                return;            
            
            order.MultiOrderToLeft = currentOrder.GroupId != null;
            
            if (currentOrder.IsOwnerGroup && currentOrders.Any(ord => ord.GroupId == currentOrder.Id && !ord.IsOwnerGroup))
            {
                order.MultiOrderToRight = true;
                return;                
            }

            // When the current order is the last input order, nothing can follow it, so no right
            // link is set.
            if (currentOrders.Count == orders.Count + 1)
                return;

            // Non-owner members of the same group; an order with a null GroupId matches other
            // members with a null GroupId.
            var multiOrderNeighbor = currentOrders.Where(ord => ord.GroupId == currentOrder.GroupId && !ord.IsOwnerGroup)?.ToList();

            if (multiOrderNeighbor is null || !multiOrderNeighbor.Any())            
                return;

            var existNewOrder = false;

            foreach (var item in multiOrderNeighbor)            
                if (!orders.Any(ord => ord.Id == item.Id))
                {
                    existNewOrder = true;
                    break;
                }

            multiOrderNeighbor = multiOrderNeighbor.OrderBy(ord => ord.HeaderInfoTime)?.ToList();

            if (multiOrderNeighbor is null)            
                return;
            
            // The current order is searched for among its sorted group members; if it is not found
            // or is the latest member, it gets no right link.
            var currentIndex = multiOrderNeighbor.IndexOf(currentOrder);

            if (currentIndex == -1)            
                return;

            if (multiOrderNeighbor.Count == currentIndex + 1)            
                return;            
                                
            // A right link is set only when some member of the group has not been built yet.
            if (existNewOrder)            
                order.MultiOrderToRight = true;                            
        }

        /// <summary>
        /// Builds a fresh status list with copied message arrays, front components first and then
        /// plugin components. If the front status is missing the result is empty even when plugin
        /// statuses exist, and a missing plugin status returns the front entries alone.
        /// </summary>
        public PluginStatus GetTerminalStatus()
        {
            List<ComponentStatus> result = new List<ComponentStatus>();

            if (frontStatus is null || frontStatus.ComponentStatuses is null)
                return new PluginStatus{ComponentStatuses = result.ToArray()};

            foreach (var componentStatus in frontStatus.ComponentStatuses)
            {
                var item = new ComponentStatus
                {
                    Id = componentStatus.Id,
                    Messages = componentStatus.Messages?.ToArray(),
                    Status = componentStatus.Status
                };

                result.Add(item);
            }

            if (pluginStatus is null || pluginStatus.ComponentStatuses is null)
                return new PluginStatus{ComponentStatuses = result.ToArray()};

            foreach (var componentStatus in pluginStatus.ComponentStatuses)
            {
                var item = new ComponentStatus
                {
                    Id = componentStatus.Id,
                    Messages = componentStatus.Messages?.ToArray(),
                    Status = componentStatus.Status
                };

                result.Add(item);
            }

            return new PluginStatus{ComponentStatuses = result.ToArray()};
        }

        /// <summary>
        /// Runs only while a closable timed error is marked as shown. It sets the hiding flag,
        /// clears the timed error fields and pushes a refresh. If the window is not a Window, the
        /// shown flag stays set and only the refresh happens.
        /// </summary>
        public void HideOldOrdersError()
        {
            lock (locker)
            {
                if (!isShowingOldOrdersError)
                    return;
                if (window is Window win)
                {
                    win.HidingErrorWithTimer = true;
                    isShowingOldOrdersError = false;
                    win.ShowingOldOrdersError = false;
                    win.ShowingErrorWithTimer = false;
                    win.MessageErrorWithTimer = string.Empty;
                    needShowOldOrdersError = false;
                }
                InternalViewUpdate();
            }
        }
    }
}
