/*
 * Keeps a lock-guarded dictionary of mapped kitchen orders, keyed by order id, and serves it as a
 * sorted view with product totals. Activate subscribes to kitchen order notifications, starts one
 * background worker, reads the balancer terminal settings and loads the existing orders with
 * retries. Update only queues incoming events. The worker takes them one at a time: it deletes the
 * entry on Removed, and otherwise maps the order through iikoPluginDataService and stores it when
 * its hash differs, raising KitchenOrdersChanged. Dispose cancels the shared token, which ends the
 * worker's blocking Take.
 */
namespace Brarovo.Front.Api.IxleMex.Domain.Services
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reactive.Disposables;
    using System.Reactive.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using Common.Interfaces;
    using Common.LoadingStatus.Enums;
    using Common.LoadingStatus.Helpers;
    using Common.LoadingStatus.Interfaces;
    using Common.Models;
    using Contracts;
    using LoadingStatus.Helpers.Enums;
    using LoadingStatus.Checker;
    using Models;
    using Brarovo.Front.Api.Data.Common;
    using Brarovo.Front.Api.Data.Kitchen;

    /// <summary>
    /// Producer/consumer service: notification callbacks produce events, a single worker consumes
    /// them, and view readers share FriesOrders under ordersListLock.
    /// </summary>
    public class KitchenOrdersService : IKitchenOrdersService, IUpdaterOrdersService, IDisposable
    {
        /// <summary>
        /// Update checks this flag. Activate sets it before doing its work and clears it again if
        /// activation throws, so a later Activate call can retry.
        /// </summary>
        private bool isActivated;

        /// <summary>
        /// Comes from cancellationSource. It is passed to the worker start, to Take and to Add, so
        /// cancelling the source stops both sides of the queue.
        /// </summary>
        private readonly CancellationToken cancellationToken;

        private readonly CancellationTokenSource cancellationSource;

        /// <summary>
        /// Holds the kitchen order notification subscription. Activate adds to it only while it is
        /// empty, so repeated activations never subscribe twice.
        /// </summary>
        private readonly CompositeDisposable subscriptions = new CompositeDisposable();

        /// <summary>
        /// Queue between the notification callback and the single worker. The default backing store
        /// is a ConcurrentQueue, so events are handled in arrival order.
        /// </summary>
        private readonly BlockingCollection<EntityChangedEventArgs<IKitchenOrder>> ordersBlockingCollection = new BlockingCollection<EntityChangedEventArgs<IKitchenOrder>>();

        /// <summary>
        /// Stops StartWorkingWithOrders from launching a second worker. The worker clears it when
        /// its loop ends after cancellation.
        /// </summary>
        private bool isOrderUpdaterWorkerStarted;

        /// <summary>
        /// Every access to FriesOrders inside this class takes this lock, because the worker writes
        /// the dictionary while view calls read it.
        /// </summary>
        private readonly object ordersListLock = new object();
        public Dictionary<Guid, OrderInfo> FriesOrders = new Dictionary<Guid, OrderInfo>();

        /// <summary>
        /// Raised after an order is added or changed, after an entry is deleted, and once after
        /// each bulk load.
        /// </summary>
        public event KitchenOrdersChangedEventHandler KitchenOrdersChanged;

        private readonly FriesPluginConfig config;

        private readonly IFriesLogger logger;

        private readonly IBalancerPluginService balancerPluginService;

        private readonly IIikoPluginDataService iikoPluginDataService;

        private readonly IBalancerNotificationService balancerNotificationService;

        /// <summary>
        /// Requested once, in the first Activate that reaches that step. Its bumpAllMultiOrders
        /// flag goes into every mapping call, and UpdateOrder throws if it is still null.
        /// </summary>
        private ResponseForTerminal terminalSettings;

        /// <summary>
        /// GetActualOrders raises this with a message naming the orders that could not be loaded,
        /// or a general message when a whole attempt fails.
        /// </summary>
        public event EventHandler<string> KitchenOrdersErrorEvent;
        public event EventHandler<bool> OldOrdersErrorEvent;
        private readonly IComponentChecker<IComponentDefinitionState> globalChecker;
        /// <summary>
        /// Role string passed to every MapOrderInfo call in this class.
        /// </summary>
        private const string FriesTerminalRole = "MFY";
        
        /// <summary>
        /// Инициализация основных моментов
        /// </summary>
        /// <param name="globalChecker"></param>
        /// <param name="logger">Логгер для сбора информации о работе плагина</param>
        /// <param name="eventViewerHelper">Менеджер событий</param>
        /// <param name="friesConfig">Конфигурация плагина</param>
        public KitchenOrdersService(IComponentChecker<IComponentDefinitionState> globalChecker, IFriesLogger logger,
            IEventViewerHelper eventViewerHelper, FriesPluginConfig friesConfig)
        {
            this.globalChecker = globalChecker;
            this.logger = logger;
            this.config = friesConfig;
            

            // The cancellation source is created before the config check, so Dispose and the token
            // work even when the constructor returns early.
            this.cancellationSource = new CancellationTokenSource();
            this.cancellationToken = this.cancellationSource.Token;
            // With no config, a zero module id or a blank balancer code, the constructor returns
            // here. The balancer, notification and data services are then left unset, and no no-op
            // handler is added.
            if (this.config == null || this.config.BalancerSettings.BalancerModuleId == 0 ||
                string.IsNullOrWhiteSpace(this.config.BalancerSettings.BalancerCode))
            {
                return;
            }
            // A no-op subscriber means the event always has at least one handler.
            KitchenOrdersChanged += () => { };
            this.balancerPluginService = new Domain.Services.KDSBalancerPluginServices.BalancerPluginService(this.config.BalancerSettings.BalancerModuleId,
                this.config.BalancerSettings.BalancerCode);
            // The notification service receives this instance, so it works against this same order
            // list.
            this.balancerNotificationService = new Domain.Services.KDSBalancerPluginServices.BalancerNotificationService(this,
                eventViewerHelper, this.logger, this.config.BalancerSettings.BalancerCode);
            this.iikoPluginDataService = new IikoPluginDataService(this.config, this.balancerNotificationService);
        }

        // Активация сервиса
        public void Activate()
        {
            // Activate can be called repeatedly; a call does nothing while the service is already
            // active.
            if (this.isActivated)
                return;
            this.isActivated = true;

            if (!this.subscriptions.Any())
                this.subscriptions.Add(PluginContext.Notifications.KitchenOrderChanged.Subscribe(this.Update));

            // The worker starts before the terminal settings and the snapshot are loaded. Events
            // queued by Update from now on reach UpdateOrder, which refuses them while
            // terminalSettings is still null.
            try
            {
                this.StartWorkingWithOrders();
                if (this.terminalSettings == null)
                {
                    this.terminalSettings = balancerPluginService.GetTerminalStatus();
                }
                GetActualOrders();
            }
            catch (Exception exception)
            {
                // Any failure is logged and the service returns to inactive. The worker and the
                // subscription stay in place for the next attempt.
                this.logger.Info($"KitchenOrdersService.Activate get error {exception}");
                this.isActivated = false;
            }
        }

        // Деактивация сервиса
        public void Deactivate()
        {
            // Only clears the flag. Update then drops new events, but the worker keeps running,
            // the subscription stays, and events already queued are still processed.
            this.isActivated = false;
        }

        private void StartWorkingWithOrders()
        {
            if (this.isOrderUpdaterWorkerStarted)
                return;

            this.isOrderUpdaterWorkerStarted = true;
            // If the token is already cancelled, the task never runs. isOrderUpdaterWorkerStarted
            // then stays true.
            Task.Factory.StartNew(this.OrdersWorker, this.cancellationToken);
        }

        // Метод-обработчик события OnKitchenOrderChanged
        public void Update(EntityChangedEventArgs<IKitchenOrder> obj)
        {
            try
            {
                // Events that arrive while the service is inactive are dropped, not queued.
                if (!this.isActivated)
                {
                    return;
                }

                this.logger.Info($"[KitchenOrdersService.Update] KitchenOrderChanged OrderId = \"{obj.Entity.Id}\", OrderNumber = \"{obj.Entity.Number}\", EventType = \"{obj.EventType}\"");
                // After cancellation this Add throws OperationCanceledException, and after Dispose
                // it throws ObjectDisposedException. The catch below logs both.
                this.ordersBlockingCollection.Add(obj, this.cancellationToken);
            }
            catch (Exception e)
            {
                this.logger.Error("{0}".FormatEx(e));
            }
        }

        /// <summary>
        /// Runs on the task started by StartWorkingWithOrders and handles one queued event per loop
        /// pass until the source is cancelled.
        /// </summary>
        private void OrdersWorker()
        {
            while (!this.cancellationSource.IsCancellationRequested)
            {
                try
                {
                    // Blocks until an event arrives. Cancellation makes Take throw
                    // OperationCanceledException, which is logged, and the loop condition then
                    // ends the worker.
                    var item = this.ordersBlockingCollection.Take(this.cancellationToken);
                    this.logger.Info($"[KitchenOrdersService.OrdersWorker] Got OrderId = {item.Entity?.Id}, OrderNumber = {item.Entity?.Number}, EventType = {item.EventType}");

                    // Removed events skip mapping. A null Entity gives a null id, which
                    // DeleteKitchenOrder ignores.
                    if (item.EventType == EntityEventType.Removed)
                    {
                        logger.Info("Get event type Removed - remove order from orders list if exist");
                        DeleteKitchenOrder(item.Entity?.Id);
                        continue;
                    }
                    UpdateOrder(item.Entity);
                }
                catch (OperationCanceledException exc)
                {
                    this.logger.Warn($"[KitchenOrdersService.OrdersWorker] Got task cancel exception = {exc}");
                }
            }

            this.isOrderUpdaterWorkerStarted = false;
        }

        /// <summary>
        /// Handles one added or changed order: it maps it, deletes it when mapping yields nothing,
        /// and stores it and raises the change event only when its content hash changed.
        /// </summary>
        private void UpdateOrder(IKitchenOrder order)
        {
            try
            {
                if (terminalSettings == null)
                {
                    throw new Exception("Balancer terminal info not found");
                }
                this.logger.Info($"[KitchenOrdersService.UpdateOrder] Start mapping kitchen order \"{order.Id}\".");
                var mappedOrder = iikoPluginDataService.MapOrderInfo(order, FriesTerminalRole, terminalSettings.bumpAllMultiOrders);
                // A null mapping means the order does not belong in the list, so any stored entry
                // for it is removed.
                if (mappedOrder == null)
                {
                    logger.Info($"[KitchenOrdersService.UpdateOrder] Start removing kitchen order \"{order.Id}\".");
                    this.DeleteKitchenOrder(order.Id);

                    return;
                }
                // Checks the hash first, so unchanged orders cause no store write, no dump and no
                // change event.
                if (!this.DishInOrderChanged(mappedOrder))
                {
                    logger.Info($"[KitchenOrdersService.UpdateOrder] Nothing has been changed in order \"{order.Id}\". Break further handling of the order.");
                    return;
                }

                this.UpdateKitchenOrder(mappedOrder);
                PrintKitchenOrderEvent(order);

                this.KitchenOrdersChanged?.Invoke();//При добавлении или обновлении заказа событие

            }
            catch (Exception exc)
            {
                // Exceptions are logged here and never reach the worker loop, so one bad order
                // does not stop processing.
                this.logger.Error($"[KitchenOrdersService.UpdateOrder] Error of parsing the order \"{order.Id}\" OrderNumber \"{order.Number}\".\r\n Ex = {exc}");
            }
        }

        /// <summary>
        /// Метод добавления заказа в список заказов текущей сессии. 
        /// </summary>
        /// <param name="order">Детализация Фрай. заказа</param>
        public void AddKitchenOrder(OrderInfo order)
        {

            // Stores or replaces an order by id. The indexer overwrites an existing entry with the
            // same id.
            if (order == null)
                return;//если заказ не определен выходим из метода
            // Makes sure every stored order carries a hash, so later SequenceEqual comparisons
            // never see a null stored hash.
            if (order.HashCode == null)
            {//Если не указан параметр свойства базы заказов
                //заполняем свойства базы заказов
                order.HashCode = order.CalculateHash();
            }
            lock (ordersListLock)//Тогда обновление Фрай. заказе 
                FriesOrders[order.Id] = order; //при обновлении данных заказа в сессии устанавливается новый параметр свойства
        }



        /// <summary>
        /// Метод обновления информации о заказе, если заказ в сессии Фрай не существует, то он добавляется
        /// </summary>
        /// <param name="order">Детализация заказа</param>
        /// <returns>Было ли обновление в сессии</returns>
        public bool UpdateKitchenOrder(OrderInfo order)
        {
            // Returns true when the order was added or its hash differs from the stored one.
            // Matching hashes return false and leave the stored instance in place.
            if (order == null)
            {//Заказ не определен
                return false;
            }

            var existingOrder = this.GetKitchenOrder(order);
            if (existingOrder == null)
            {// Такого заказа в списке нет - добавляем
                AddKitchenOrder(order);
                return true;
            }

            if (order.HashCode == null)
            {
                order.HashCode = order.CalculateHash();
            }

            // Compares the stored hash with the incoming one byte by byte. For example, if the
            // same order arrives twice with identical content, the hashes match and nothing is
            // written.
            if (existingOrder.HashCode.SequenceEqual(order.HashCode))
            {// Обновлений нет
                return false;
            }

            // Removal and re-adding take the lock separately, so between them a reader can briefly
            // find no entry for this id.
            lock (ordersListLock)
            {//Обновились данные - удаляем конкретный заказ и добавляем новый из списка
                FriesOrders.Remove(existingOrder.Id);
            }

            AddKitchenOrder(order);
            return true;
        }

        /// <summary>
        /// Метод получения информации о конкретном заказе
        /// </summary>
        /// <param name="order">Детализация заказа</param>
        /// <returns>Информация о заказе</returns>
        private OrderInfo GetKitchenOrder(OrderInfo order)
        {
            // Looks up the stored instance by the Id of the given order. It returns null for a
            // null argument or an unknown id.
            if (order == null)
            {//Заказ не определен
                return null;
            }

            lock (ordersListLock)
            {//Поиск по идентификатору в списке заказов
                if (FriesOrders.ContainsKey(order.Id))
                {//Вернуть найденый заказ в списке
                    return FriesOrders[order.Id];
                }
            }

            return null;
        }

        /// <summary>
        /// Проверка на наилчие в сессии обновления заказа
        /// </summary>
        public bool DishInOrderChanged(OrderInfo order)
        {
            // Returns true for an order not yet stored. For a stored order it computes a fresh
            // hash with CalculateHash and compares it with the hash held by the stored entry.
            if (order == null)
                return false;//Заказ не определен
            lock (ordersListLock)
            {
                if (!FriesOrders.ContainsKey(order.Id))
                    return true;// Необходимо добавить - такого заказа в списке нет
            }

            var existentOrder = GetKitchenOrder(order);
            if (existentOrder == null)
                return true;//Заказ не найден в сессии

            return !existentOrder.HashCode.SequenceEqual(order.CalculateHash());//Сравнение
        }

        /// <summary>
        /// Метод удаления заказа из списка заказов текущей сессии
        /// </summary>
        /// <param name="id">Идентификатор заказа</param>
        public void DeleteKitchenOrder(Guid? id)
        {

            // A null or empty id does nothing. The change event is raised only when an entry was
            // actually removed.
            if (!id.HasValue || Guid.Empty.Equals(id))
                return;//Невозможно определить идентификатор заказа или идентификатор отсутствует
            lock (ordersListLock)
            {
                if (!FriesOrders.ContainsKey(id.Value))
                    return;//Данный элемент отсутствует в списке
                FriesOrders.Remove(id.Value);//Элемент находится в списке - удаляем
            }
            this.KitchenOrdersChanged?.Invoke();//Общее событие после удаления заказа
        }

        /// <summary>
        /// Метод получения упорядоченного списка заказов. 
        /// </summary>
        /// <returns>Детализация заказа</returns>
        public List<OrderCell> GetCurrentOrders()
        {
            // Returns null, not an empty list, when nothing is stored; GetFriesOrdersView relies
            // on this. Flagging, sorting and projecting all happen under the lock, and the
            // ownership flags are written onto the stored OrderInfo objects.
            lock (ordersListLock)
            {
                if (FriesOrders.Count == 0)
                    return null;
                var friesOrders = FriesOrders.Values?.ToList();//Получение списка всех заказов в сессии

                SetIsOwnerGroupForOrderInList(friesOrders);

                var sortedFriesOrders = SortOrdersList(friesOrders);//Упорядочивание списка

                return ToOrderCells(sortedFriesOrders);
            }
        }

        /// <summary>
        /// Метод сортировки списка заказов 
        /// </summary>
        /// <param name="ordersToSort">Структура хранения данных о заказах  Fries</param>
        /// <returns>Отсортированный список заказов</returns>
        private List<OrderInfo> SortOrdersList(List<OrderInfo> ordersToSort = null)
        {
            // Places each group owner's members straight after the owner. Example: A 10:00 (no
            // group), B 10:01, E 10:02 (no group), C 10:03 with GroupId B. In time order these are
            // A, B, E, C. B pulls C in after itself, so the result is A, B, C, E. A member created
            // before its owner keeps its own time slot.
            if (ordersToSort == null)
            {// Нет заказов
                return new List<OrderInfo>();
            }

            // Without any grouped orders, a plain sort by creation time is enough.
            if (ordersToSort.All(order => !order.GroupId.HasValue))
            {// В списке нет объединенных заказов
                return ordersToSort.OrderBy(order => order.TimeCreated).ToList();
            }

            // В списке есть объединенные заказы
            var calculatedOrder = new List<OrderInfo>();
            foreach (var order in ordersToSort.OrderBy(order => order.TimeCreated))
            {
                // Skips orders already placed as part of an earlier owner's group.
                if (calculatedOrder.Any(ord => ord.Id == order.Id))
                {// Заказ уже рассмотрен
                    continue;
                }

                var friesOrdersGroup = ordersToSort.Where(ord => ord.GroupId == order.Id)?
                    .OrderBy(ord => ord.TimeCreated).ToList();//Получение заказов группы

                if(friesOrdersGroup == null || !friesOrdersGroup.Any())
                {//Заказ не является владельцем группы

                    calculatedOrder.Add(order);//Вноим его в отсортированный список

                    continue;
                }

                calculatedOrder.Add(order);

                foreach(var orderGroup in friesOrdersGroup)
                {
                    if(!calculatedOrder.Any(ord => ord.Id == orderGroup.Id))
                    {// Такого заказа еще не было при обработке
                        calculatedOrder.Add(orderGroup);
                    }
                }
            }

            return calculatedOrder;
        }

        // Метод синхронизации заказов
        private void GetActualOrders()
        {
            // Makes at most MaxRetryGetActualOrders attempts; with a setting of 0 or less it makes
            // none. Only a failure of a whole attempt counts toward the limit; per-order failures
            // do not. With a setting of 3, attempts 1, 2 and 3 run unless one succeeds first.
            var countErrors = 1;
            while(countErrors <= this.config.ExceptionSettings.MaxRetryGetActualOrders)
            {
                try
                {
                    var kitchenOrders = PluginContext.Operations.GetKitchenOrders(false)
                        ?.ToList();

                    if(kitchenOrders == null || !kitchenOrders.Any())
                    {
                        // An empty snapshot still marks the Orders component as successful and
                        // ends the retries.
                        ComponentDefinitionHelper.Success(CheckerHelper.GetComponentDefinitionByStateId(this.globalChecker, ComponentDefinitionStateId.Orders));

                        break;
                    }

                    var itemsCount = 0;

                    var calculatedKitchenOrders = new List<OrderInfo>();
                    var badOrders = new HashSet<Guid>();

                    foreach(var kitchenOrder in kitchenOrders)
                    {
                        try
                        {
                            #region Debug

                            // Debug switch: the order met when itemsCount equals
                            // DebugOldOrdersErrorNumber is recorded as bad without being mapped.
                            // itemsCount grows for mapped, failed and debug-skipped orders, but
                            // not for orders whose mapping is null.
                            if(this.config.PluginSettings.DebugOldOrdersError
                                && this.config.PluginSettings.DebugOldOrdersErrorNumber == itemsCount)
                            {
                                itemsCount++;
                                if(!badOrders.Contains(kitchenOrder.Id))
                                {
                                    badOrders.Add(kitchenOrder.Id);
                                }

                                this.logger.Error($"Can't update order with id {kitchenOrder.Id}");

                                continue;
                            }

                            #endregion

                            var mappedKitchenOrder = this.iikoPluginDataService.MapOrderInfo(kitchenOrder, FriesTerminalRole, terminalSettings.bumpAllMultiOrders);
                            if(mappedKitchenOrder == null)
                            {
                                continue;
                            }
                            calculatedKitchenOrders.Add(mappedKitchenOrder);
                            itemsCount++;
                        }
                        catch(Exception exc)
                        {
                            // A mapping failure marks only this order as bad; the rest of the
                            // snapshot is still loaded.
                            itemsCount++;

                            if(!badOrders.Contains(kitchenOrder.Id))
                            {
                                badOrders.Add(kitchenOrder.Id);
                            }

                            this.logger.Error($"Can't update order with id {kitchenOrder.Id} with error:\r\n {exc}");
                        }
                    }

                    // Each mapped order that another mapped order references through GroupId is
                    // marked as a group owner before it is merged through the same hash-checked
                    // path the worker uses.
                    foreach(var order in calculatedKitchenOrders)
                    {
                        if(calculatedKitchenOrders.Any(kitchenOrder => kitchenOrder.GroupId == order.Id))
                        {// На заказ ссылаются другие заказы группы
                            order.IsOwnerGroup = true;
                        }
                        this.UpdateOrderInfo(order);
                    }

                    if(badOrders.Any())
                    {
                        this.KitchenOrdersErrorEvent?.Invoke(this, $"Can't update old orders {string.Join(", ", badOrders.Select(id => id))}");
                    }

                    // Clears an Error state on the Orders component only when this attempt has
                    // completed.
                    if(CheckerHelper.GetComponentDefinitionByStateId(this.globalChecker, ComponentDefinitionStateId.Orders).State.Status == Status.Error)
                    {
                        ComponentDefinitionHelper.Success(CheckerHelper.GetComponentDefinitionByStateId(this.globalChecker, ComponentDefinitionStateId.Orders));
                    }

                    // Raised once per successful attempt, whether or not any stored entry changed.
                    this.KitchenOrdersChanged?.Invoke();
                }
                catch(Exception exc)
                {
                    this.logger.Error($"Can't update orders with error:\r\n {exc}");

                    this.KitchenOrdersErrorEvent?.Invoke(this, $"Can't update old orders.");
                    // A failed attempt raises the error event, counts toward the limit and retries
                    // from the start.
                    countErrors++;
                    continue;
                }

                // Leaves the loop after a completed attempt, even if some orders were bad.
                break;
            }
        }

        /// <summary>
        /// Метод выставления флага объединенного заказа
        /// </summary>
        /// <param name="orders">Список заказов</param>
        private void SetIsOwnerGroupForOrderInList(List<OrderInfo> orders)
        {
            // Gathers every GroupId that any order uses. When none is found, existing flags are
            // left as they are. Otherwise each order's flag is set to whether its Id is in that
            // set, so flags can also be cleared. Example: C.GroupId = B sets B to true and A and C
            // to false.
            if (orders == null)
                return;//Нет полученных заказов - выходим
            var idList = new HashSet<Guid>();

            foreach (var order in orders)
            {//Каждый заказ
                if (order.GroupId.HasValue && !idList.Contains(order.GroupId.Value))
                {//Заказ входит в объединенный, владелец еще не был добавлен в список
                    idList.Add(order.GroupId.Value);//добавляем
                }
            }

            if (idList == null || !idList.Any())
                return;//Нет объединенных заказов
            foreach (var order in orders)
            {//Каждый заказ 
                order.IsOwnerGroup = idList.Contains(order.Id);
            }
        }

        /// <summary>
        /// Wraps UpdateKitchenOrder and discards its result, so bulk loading raises no per-order
        /// events.
        /// </summary>
        private void UpdateOrderInfo(OrderInfo orderInfo)
        {
            if (orderInfo == null)
            {
                return;
            }

            UpdateKitchenOrder(orderInfo);
        }

        /// <summary>
        /// Diagnostic log dump of one kitchen order. The item section runs inside its own try, so a
        /// failure there is logged and the closing line is still written.
        /// </summary>
        private void PrintKitchenOrderEvent(IKitchenOrder kitchenOrder)
        {
            logger.Info("---------------------Get kitchenOrder--------------------------");
            logger.Info($": Id {kitchenOrder.Id}");
            logger.Info($": GroupKitchenOrderId {kitchenOrder.GroupKitchenOrderId}");
            logger.Info($": BaseOrderId {kitchenOrder.BaseOrderId}");
            logger.Info($": CookingPriority {kitchenOrder.CookingPriority}");
            logger.Info($": ExternalNumber {kitchenOrder.ExternalNumber}");
            logger.Info($": OriginName {kitchenOrder.OriginName}");
            logger.Info($": OrderType {kitchenOrder.OrderType}");


            try
            {
                logger.Info($"Items count {kitchenOrder.Items.Count}");

                if (kitchenOrder.Items.Any() == true)
                {
                    // Only product items are listed; other item kinds are skipped.
                    foreach (var item in kitchenOrder.Items.OfType<IKitchenOrderProductItem>())
                    {
                        logger.Info($": Item {item.Product.Name}");
                        logger.Info($": ItemAmount {item.Amount}");

                        foreach (var modifier in item.Modifiers)
                        {
                            logger.Info($": ModifierItem {modifier.Product.Name}");
                            logger.Info($": ModifierItemAmount {modifier.Amount}");
                            logger.Info($": ModifierSeparate {modifier.IsSeparate}");
                        }

                        foreach (var modifierZero in item.ZeroAmountModifiersData)
                        {
                            logger.Info($": ModifierItem {modifierZero.Product.Name}");
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                logger.Error(exception.Message, exception);
            }

            logger.Info("---------------------End kitchenOrder--------------------------");
        }

        /// <summary>
        /// Sends a bump for the order with this id to the balancer. An unknown id returns silently.
        /// A null or error response is only logged, and the local list is not changed here.
        /// </summary>
        public void BumpOrder(Guid bumpId)
        {
            logger.Info($"Start bump order \"{bumpId}\"");
            var bumpOrder = PluginContext.Operations.GetKitchenOrderById(bumpId);
            if (bumpOrder == null)
            {
                return;
            }

            logger.Info($"Get bump order \"{bumpId}\" with number = \"{bumpOrder.Number}\"");

            Response response = this.balancerPluginService.Bump(bumpOrder);

            if(response == null)
            {
                logger.Error($"With bump for order \"{bumpId}\" returns null");

                return;
            }

            if(response.error)
            {
                logger.Error($"With bump for order \"{bumpId}\" returns error is true. Error message = \"{response.message}\"");
            }
        }
        /// <summary>
        /// Projects the sorted orders into view cells in the same order, building new product cell
        /// lists from each order's ProductInfos.
        /// </summary>
        private List<OrderCell> ToOrderCells(List<OrderInfo> orders)
        {
            if (orders == null)
            {
                return null;
            }
            return orders.Select(x => new OrderCell
            {
                Id = x.Id,
                Number = x.Number,
                DataCashNumber = x.DataCashNumber,
                HeaderInfoTime = x.TimeCreated,
                IsCarOrder = x.IsCarOrder,
                IsMobileOrder = x.IsMobileOrder,
                SortIndex = x.SortIndex,
                ProductInfos = x.ProductInfos.Select(p => new ProductInfoCell
                {
                    Name = p.Name,
                    Amount = p.Amount,
                    ModifierName = p.ModifierName
                }).ToList(),
                OrderStatus = x.OrderStatus,
                IsCanceled = x.IsCanceled,
                GroupId = x.GroupId,
                IsOwnerGroup = x.IsOwnerGroup,
                ExternalNumber = x.ExternalNumber,
                CloseDateTime = x.CloseDateTime,
                CloseDateTimePriority = x.CloseDateTimePriority,
                SpecialPrefix = x.SpecialPrefix,
            }).ToList();
        }

        /// <summary>
        /// Totals amounts per name and modifier pair across all orders. Example: Fries/Salt amounts
        /// 1 and 2 in two orders give one cell with amount 3, while Fries with another modifier
        /// stays a separate cell.
        /// </summary>
        public List<ProductInfoCell> CalculatedTotalProductInfos(List<OrderCell> orders)
        {
            if (orders == null)
            {
                return null;
            }

            return  orders.SelectMany(o => o.ProductInfos)
                .GroupBy(item => 
                    new { item.Name, item.ModifierName })
                .Select(
                    group => new ProductInfoCell
                    {
                        Name = group.Key.Name,
                        Amount = group.Sum(s => s.Amount),
                        ModifierName = group.Key.ModifierName
                    }).ToList();
        }

        public FriesOrdersView GetFriesOrdersView()
        {
            // GetCurrentOrders returns null when nothing is stored, which gives an empty view.
            var orders = this.GetCurrentOrders();
            this.logger.Info($"[KitchenOrdersService.GetFriesOrdersView] Current orders count is {orders?.Count}.");
            if(orders == null)
            {
                return new FriesOrdersView();
            }

            var ids = orders.Select(o => o.Id).ToList();
            this.logger.Info($"[KitchenOrdersService.GetFriesOrdersView] Current order ids are: {string.Join(",", ids)}.");

            var totalProducts = CalculatedTotalProductInfos(orders);

            return new FriesOrdersView
            {
                CurrentOrders = orders,
                TotalProductInfos = totalProducts
            };
        }

        /// <summary>
        /// Parameterless handler type used by KitchenOrdersChanged.
        /// </summary>
        public delegate void KitchenOrdersChangedEventHandler();

        #region IDisposable

        /// <summary>
        /// Subscriptions are disposed before cancellation, so no new events arrive. Cancel then
        /// wakes the worker out of Take before the source and the queue are disposed.
        /// </summary>
        public void Dispose()
        {
            this.balancerNotificationService?.Dispose();
            this.subscriptions?.Dispose();
            this.cancellationSource?.Cancel();
            this.cancellationSource?.Dispose();
            this.ordersBlockingCollection?.Dispose();
        }

        #endregion
    }
}
