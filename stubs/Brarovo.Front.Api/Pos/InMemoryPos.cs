// Stand-in for the Brarovo Front POS behind PluginContext: an in-memory POS with terminals, external operations
// (register / call), external notifications, kitchen orders with their external data and change notifications.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using Brarovo.Front.Api.Data.Assortment;
using Brarovo.Front.Api.Data.Common;
using Brarovo.Front.Api.Data.Kitchen;
using Brarovo.Front.Api.Data.Organization;
using Brarovo.Front.Api.Exceptions;

namespace Brarovo.Front.Api.Pos
{
    public class InMemoryPos : IOperationService, INotificationService
    {
        private readonly object sync = new object();
        private readonly List<ITerminal> terminals = new List<ITerminal>();
        private readonly Dictionary<(Guid, string, string), Delegate> operations = new Dictionary<(Guid, string, string), Delegate>();
        private readonly Dictionary<string, ReplaySubject<string>> externalNotifications = new Dictionary<string, ReplaySubject<string>>();
        private readonly Subject<EntityChangedEventArgs<IKitchenOrder>> kitchenOrderChanged = new Subject<EntityChangedEventArgs<IKitchenOrder>>();
        private readonly Dictionary<Guid, KitchenOrder> kitchenOrders = new Dictionary<Guid, KitchenOrder>();
        private readonly Dictionary<Guid, Dictionary<string, ExternalDataItem>> externalData = new Dictionary<Guid, Dictionary<string, ExternalDataItem>>();

        public InMemoryPos(string hostTerminalName)
        {
            HostTerminal = new Terminal { Name = hostTerminalName };
            terminals.Add(HostTerminal);
        }

        public Terminal HostTerminal { get; }

        public IEnumerable<ITerminal> GetTerminals()
        {
            lock (sync) return terminals.ToList();
        }

        public ITerminal GetHostTerminal() => HostTerminal;

        public ITerminalsGroup GetHostTerminalsGroup() => new TerminalsGroup { MainTerminal = HostTerminal };

        public IDisposable RegisterExternalOperation<TRequest, TResponse>(string serviceName, string operationName,
            Func<(TRequest operationParameters, string callerPluginName, int callerTerminalNumber, Guid callerTerminalId), TResponse> callback)
        {
            var key = (HostTerminal.Id, serviceName, operationName);
            lock (sync)
            {
                if (operations.ContainsKey(key))
                    throw new InvalidOperationException($"External operation {serviceName}.{operationName} is already registered.");
                operations[key] = callback;
            }
            return Disposable.Create(() =>
            {
                lock (sync) operations.Remove(key);
            });
        }

        public TResponse CallExternalOperation<TRequest, TResponse>(int moduleId, string serviceName, string operationName, TRequest request, ITerminal terminal)
        {
            Delegate callback;
            lock (sync) operations.TryGetValue(((terminal ?? HostTerminal).Id, serviceName, operationName), out callback);
            if (callback == null)
                throw new InvalidOperationException($"External operation {serviceName}.{operationName} of module {moduleId} is not registered on terminal {terminal?.Name}.");
            var typed = (Func<(TRequest, string, int, Guid), TResponse>)callback;
            return typed((request, "Brarovo.Front", 1, HostTerminal.Id));
        }

        public IObservable<string> GetExternalNotificationSubscription(string notificationName) => GetNotificationSubject(notificationName);

        /// <summary>What a plugin's SendExternalNotification does: every subscriber of the name receives the message; a later one, the last message.</summary>
        public void PublishExternalNotification(string notificationName, string message) => GetNotificationSubject(notificationName).OnNext(message);

        private ReplaySubject<string> GetNotificationSubject(string notificationName)
        {
            lock (sync)
            {
                if (!externalNotifications.TryGetValue(notificationName, out var subject))
                    externalNotifications[notificationName] = subject = new ReplaySubject<string>(1);
                return subject;
            }
        }

        public IObservable<EntityChangedEventArgs<IKitchenOrder>> KitchenOrderChanged => kitchenOrderChanged;

        public void AddOrUpdateKitchenOrder(KitchenOrder order)
        {
            EntityEventType eventType;
            lock (sync)
            {
                eventType = kitchenOrders.ContainsKey(order.Id) ? EntityEventType.Updated : EntityEventType.Created;
                if (eventType == EntityEventType.Updated)
                    order.Revision = kitchenOrders[order.Id].Revision + 1;
                kitchenOrders[order.Id] = order;
            }
            kitchenOrderChanged.OnNext(new EntityChangedEventArgs<IKitchenOrder>(order, eventType));
        }

        public void RemoveKitchenOrder(Guid id)
        {
            KitchenOrder order;
            lock (sync)
            {
                if (!kitchenOrders.TryGetValue(id, out order)) return;
                kitchenOrders.Remove(id);
                externalData.Remove(id);
            }
            kitchenOrderChanged.OnNext(new EntityChangedEventArgs<IKitchenOrder>(order, EntityEventType.Removed));
        }

        public IEnumerable<IKitchenOrder> GetKitchenOrders(bool includeDeleted)
        {
            lock (sync) return kitchenOrders.Values.ToList();
        }

        public IKitchenOrder GetKitchenOrderById(Guid id)
            => TryGetKitchenOrderById(id) ?? throw new EntityNotFoundException($"Kitchen order {id} not found.");

        public IKitchenOrder TryGetKitchenOrderById(Guid id)
        {
            lock (sync) return kitchenOrders.TryGetValue(id, out var order) ? order : null;
        }

        public IProductGroup TryGetParentByProduct(IProduct product) => (product as Product)?.Parent;

        public void AddOrUpdateKitchenOrderExternalData(IKitchenOrder order, string key, ExternalDataItem item)
        {
            lock (sync)
            {
                if (!externalData.TryGetValue(order.Id, out var data))
                    externalData[order.Id] = data = new Dictionary<string, ExternalDataItem>();
                data[key] = item;
            }
        }

        public IReadOnlyDictionary<string, string> GetKitchenOrderAllExternalData(IKitchenOrder order, bool includeNonPersistent)
        {
            lock (sync)
            {
                return externalData.TryGetValue(order.Id, out var data)
                    ? data.Where(d => includeNonPersistent || d.Value.IsPersistent).ToDictionary(d => d.Key, d => d.Value.Value)
                    : new Dictionary<string, string>();
            }
        }

        public string TryGetKitchenOrderExternalDataByKey(IKitchenOrder order, string key)
        {
            lock (sync)
                return externalData.TryGetValue(order.Id, out var data) && data.TryGetValue(key, out var item) ? item.Value : null;
        }
    }

    /// <summary>The POS's plugin log: one line an entry.</summary>
    public class PosLog : ILog
    {
        private readonly TextWriter writer;

        public PosLog(TextWriter writer) => this.writer = writer ?? TextWriter.Null;

        public void Info(string message) => Write("INFO", message);
        public void InfoFormat(string format, params object[] args) => Write("INFO", string.Format(format, args));
        public void Warn(string message) => Write("WARN", message);
        public void Error(string message) => Write("ERROR", message);
        public void Error(string message, Exception exception) => Write("ERROR", message + " " + exception?.Message);

        private void Write(string level, string message)
        {
            lock (writer) writer.WriteLine($"{DateTime.Now:HH:mm:ss.fff} {level} {message}");
        }
    }
}
