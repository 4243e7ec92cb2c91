namespace Brarovo.Front.Api.IxleMex.Domain.Services.KDSBalancerPluginServices
{
    using System;
    using System.Collections.Concurrent;
    using System.Linq;
    using System.Reactive.Disposables;
    using System.Reactive.Linq;
    using System.Threading.Tasks;
    using Brarovo.Front.Api.Data.Kitchen;
    using Brarovo.Front.Api.IxleMex.Common.Interfaces;
    using Brarovo.Front.Api.IxleMex.Domain.Contracts;
    using Brarovo.Front.Api.IxleMex.Domain.Helpers;
    using Brarovo.Front.Api.IxleMex.Domain.Models;

    /// <inheritdoc />
    public class BalancerNotificationService : IBalancerNotificationService
    {
        /// <summary>
        /// Куча сабскрипшенов, которую будем диспоузить при необходимости
        /// </summary>
        private readonly CompositeDisposable subscriptions = new CompositeDisposable();
        
        /// <summary>
        /// Логгер плагина
        /// </summary>
        private readonly IFriesLogger logger;

        /// <summary>
        /// Хелпер для записи событий в журнал windows
        /// </summary>
        private readonly IEventViewerHelper eventViewerHelper;

        /// <summary>
        /// обработчик обновления данных о заказе
        /// </summary>
        private readonly IUpdaterOrdersService updaterOrders;

        /// <summary>
        /// выполняемый терминал
        /// </summary>
        private readonly string terminalCode;

        /// <summary>
        /// Закешированные данные для KitchenOrder (с признаками того, что позиция перемещена по KVS и 
        /// что это заказ, содержащий несколько блюд, каждое из которых должно быть приготовлено на одном терминале)
        /// </summary>
        private readonly ConcurrentDictionary<Guid, KitchenOrderData> kitchenOrderData = new ConcurrentDictionary<Guid, KitchenOrderData>();

        /// <summary>
        /// Инициализация BalancerNotificationService.cs
        /// </summary>
        /// <param name="updaterOrders">сервис для обработки заказов в KitchenOrder</param>
        /// <param name="eventViewerHelper">Хелпер для записи событий в журнал windows</param>
        /// <param name="logger">Логгер плагина</param>
        public BalancerNotificationService(
            IUpdaterOrdersService updaterOrders,
            IEventViewerHelper eventViewerHelper,
            IFriesLogger logger,
            string terminalCode)
        {
            this.logger = logger;
            this.eventViewerHelper = eventViewerHelper;
            this.updaterOrders = updaterOrders;
            this.terminalCode = terminalCode;

            // Init only starts a thread-pool task, so the constructor returns before the
            // subscription exists. Notifications sent before the task subscribes are not received.
            this.Init();
        }

        /// <summary>
        /// Освободить подписки и очистить кеш
        /// </summary>
        /// <seealso cref="System.IDisposable" />
        public void Dispose()
        {
            // After disposal, CompositeDisposable disposes anything added later, so an Init task
            // that finishes late does not leave a live subscription.
            this.subscriptions?.Dispose();
            this.kitchenOrderData.Clear();
        }

        /// <summary>
        /// Получить закешированные данные для KitchenOrder
        /// </summary>
        /// <param name="orderId">ид заказа KitchenOrder</param>
        /// <returns>закешированные данные для KitchenOrder</returns>
        public KitchenOrderData GetKithenOrderData(Guid orderId)
        {
            // Returns null for any order with no cached entry, so callers must handle null.
            return this.kitchenOrderData.TryGetValue(orderId, out var data) ? data : null;
        }

        /// <summary>
        /// Инициализация и подписка на систему нотификаций
        /// </summary>
        private void Init()
        {
            Task.Run(() =>
            {
                try
                {
                    // Failures are logged and not rethrown, so the service keeps running with an
                    // empty cache.
                    this.subscriptions.Add(
                        PluginContext.Operations.GetExternalNotificationSubscription("Brarovo.Front.Api.KDSBalancePlugin.Data")
                        .Subscribe(this.BalancerNotification));
                }
                catch (Exception error)
                {
                    this.logger.Error($"[{nameof(BalancerNotificationService)}|{nameof(this.Init)}] PluginContext.Operations.GetExternalNotificationSubscription(Constants.KDSBalancePluginData).Subscribe(BalancerNotification) returns error\r\n{error}");
                    this.eventViewerHelper?.WriteError($"Ошибка подписки на событие Brarovo.Front.Api.KDSBalancePlugin.Data {error.Message}");
                }
            });
        }

        /// <summary>
        /// Обработчик нотификаций от бэка 
        /// </summary>
        /// <param name="notification">данные внешнего плагина</param>
        private void BalancerNotification(string notification)
        {
            try
            {
                this.logger.Info($"[BalancerNotificationService|BalancerNotification] Get balancer notification: {notification}");
                // A notification that fails to deserialize ends in the outer catch and is only
                // logged.
                var data = SerializeHelper.Deserialize<KitchenOrderData>(notification);

                try
                {
                    // A null result and an EntityNotFoundException lead to the same cleanup: the
                    // order leaves the kitchen order list and this cache.
                    var order = PluginContext.Operations.TryGetKitchenOrderById(data.kitchenOrderId);
                    if (order == null)
                    {
                        this.logger.Info($"[{nameof(BalancerNotificationService)}|{nameof(this.BalancerNotification)}] Order {data.kitchenOrderId} is null, try send remove");

                        this.updaterOrders.DeleteKitchenOrder(data.kitchenOrderId);
                        RemoveKitchenOrderData(data.kitchenOrderId);
                        return;
                    }

                    // The cached data carries the revision of the order as read here, not the one
                    // sent in the notification.
                    data.revision = order.Revision;

                    // The check reads the previously cached entry for this order, so it must run
                    // before the cache is overwritten below. Swapping these steps would always
                    // compare the new data with itself.
                    if (!this.IsNeedToSendEntityChangedNotification(data))
                    {
                        // Означает что этот заказ не нужно обновлять на этом терминале, его нужно обновлять только на терминале указанном в data.terminals
                        return;
                    }

                    if (this.kitchenOrderData.ContainsKey(data.kitchenOrderId))
                    {
                        // Обновляем кеш для данного kitchenOrderId
                        this.kitchenOrderData[data.kitchenOrderId] = data;
                    }
                    else
                    {
                        // Добавляем в кеш в первый раз
                        this.kitchenOrderData.TryAdd(data.kitchenOrderId, data);
                    }

                    // Обновляем данные в BrarovoOperational на нашем терминале
                    var entityChangedEvent = new Data.Common.EntityChangedEventArgs<Data.Kitchen.IKitchenOrder>(order, Data.Common.EntityEventType.Updated);
                    // This goes through the updater's Update, which queues the event only while
                    // that service is activated.
                    this.updaterOrders.Update(entityChangedEvent);
                }
                catch (Brarovo.Front.Api.Exceptions.EntityNotFoundException error)
                {
                    this.logger.Error($"[{nameof(BalancerNotificationService)}] Get exception for TryGetKitchenOrderById for order \"{data.kitchenOrderId}\": {error}");
                    this.updaterOrders.DeleteKitchenOrder(data.kitchenOrderId);
                    RemoveKitchenOrderData(data.kitchenOrderId);
                }
            }
            catch (Exception error)
            {
                this.logger.Error($"{error}");
            }
        }

        /// <summary>
        /// Проверка нужно ли обновлять заказ
        /// </summary>
        /// <param name="data">данные о записи</param>
        /// <returns>заказ нужно обновить?</returns>
        private bool IsNeedToSendEntityChangedNotification(KitchenOrderData data)
        {
            // Определяем, что "текущая" позиция перекинута на наш терминал,
            // значит обновляем данные в BrarovoOperational в любом случае
            if (data.actions.Any(action => string.Equals(action.terminalCode, this.terminalCode, StringComparison.CurrentCultureIgnoreCase)))
            {
                return true;
            }

            // With no action for this terminal and no cached entry, the order is not shown here,
            // so it is neither cached nor updated.
            if (!this.kitchenOrderData.ContainsKey(data.kitchenOrderId))
            {
                return false;
            }

            // Признак того, что позиция перекинута куда-то по KVS
            var isConveyMove = this.kitchenOrderData[data.kitchenOrderId].actions.Any(action => string.Equals(action.terminalCode, this.terminalCode, StringComparison.CurrentCultureIgnoreCase));
            // isConveyMove is taken from the previously cached data, not from the new
            // notification. An order that had an action for this terminal before keeps being
            // updated after the new notification stops naming this terminal, until a later
            // notification finds the cached entry without one.
            if (!isConveyMove)
            {
                // Команда перекинута целиком на другой KDS, удаляем из кеша и ничего не обновляем для команды
                this.logger.Info($"[{nameof(BalancerNotificationService)}|{nameof(this.BalancerNotification)}] Order {data.kitchenOrderId} is not shown or removed. Remove cash for order");
                this.RemoveKitchenOrderData(data.kitchenOrderId);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Удаляем закешированные данные для KitchenOrder
        /// </summary>
        /// <param name="orderId">ид заказа KitchenOrder</param>
        private void RemoveKitchenOrderData(Guid orderId)
        {
            this.logger.Info($"Start remove KitchenOrderData for order = {orderId}");
            if (this.kitchenOrderData.ContainsKey(orderId))
            {
                // An id that is not cached only produces the two log lines.
                this.kitchenOrderData.TryRemove(orderId, out KitchenOrderData _);
            }

            this.logger.Info($"End remove KitchenOrderData for order = {orderId}");
        }
    }
}
