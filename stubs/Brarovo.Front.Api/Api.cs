// Stand-in for the Brarovo Front POS plugin SDK (Brarovo.Front.Api): only the types and members that the
// project's files call. The behaviour of the POS behind PluginContext lives in Pos/InMemoryPos.cs.
using System;
using System.Collections.Generic;
using Brarovo.Front.Api.Data.Assortment;
using Brarovo.Front.Api.Data.Common;
using Brarovo.Front.Api.Data.Kitchen;
using Brarovo.Front.Api.Data.Organization;

namespace Brarovo.Front.Api
{
    public interface IFrontPlugin : IDisposable
    {
    }

    public interface ILog
    {
        void Info(string message);
        void InfoFormat(string format, params object[] args);
        void Warn(string message);
        void Error(string message);
        void Error(string message, Exception exception);
    }

    public interface INotificationService
    {
        IObservable<EntityChangedEventArgs<IKitchenOrder>> KitchenOrderChanged { get; }
    }

    public interface IOperationService
    {
        IEnumerable<ITerminal> GetTerminals();
        ITerminal GetHostTerminal();
        ITerminalsGroup GetHostTerminalsGroup();
        IDisposable RegisterExternalOperation<TRequest, TResponse>(string serviceName, string operationName,
            Func<(TRequest operationParameters, string callerPluginName, int callerTerminalNumber, Guid callerTerminalId), TResponse> callback);
        TResponse CallExternalOperation<TRequest, TResponse>(int moduleId, string serviceName, string operationName, TRequest request, ITerminal terminal);
        IObservable<string> GetExternalNotificationSubscription(string notificationName);
        IEnumerable<IKitchenOrder> GetKitchenOrders(bool includeDeleted);
        IKitchenOrder GetKitchenOrderById(Guid id);
        IKitchenOrder TryGetKitchenOrderById(Guid id);
        IProductGroup TryGetParentByProduct(IProduct product);
        void AddOrUpdateKitchenOrderExternalData(IKitchenOrder order, string key, ExternalDataItem item);
        IReadOnlyDictionary<string, string> GetKitchenOrderAllExternalData(IKitchenOrder order, bool includeNonPersistent);
        string TryGetKitchenOrderExternalDataByKey(IKitchenOrder order, string key);
    }

    public static class PluginContext
    {
        public static IOperationService Operations { get; private set; }
        public static INotificationService Notifications { get; private set; }
        public static ILog Log { get; private set; }
        public static string ShutdownReason { get; private set; }

        /// <summary>What the POS does before it creates a plugin.</summary>
        public static void Initialize(IOperationService operations, INotificationService notifications, ILog log)
        {
            Operations = operations;
            Notifications = notifications;
            Log = log;
            ShutdownReason = null;
        }

        public static void Shutdown(string reason)
        {
            ShutdownReason = reason;
            Log?.Warn("Plugin shutdown requested: " + reason);
        }
    }

    public class ExternalDataItem
    {
        public ExternalDataItem(string value, bool isPersistent)
        {
            Value = value;
            IsPersistent = isPersistent;
        }

        public string Value { get; }
        public bool IsPersistent { get; }
    }

    public enum OrderServiceTypes
    {
        Common,
        DeliveryByCourier,
        DeliveryPickUp,
        DeliveryCar
    }
}

namespace Brarovo.Front.Api.Attributes
{
    [AttributeUsage(AttributeTargets.Class)]
    public class PluginLicenseModuleIdAttribute : Attribute
    {
        public PluginLicenseModuleIdAttribute(int moduleId) => ModuleId = moduleId;
        public int ModuleId { get; }
    }
}

namespace Brarovo.Front.Api.Exceptions
{
    public class EntityNotFoundException : Exception
    {
        public EntityNotFoundException(string message) : base(message) { }
    }
}

namespace CloudApi.Client
{
    public class HttpUnsuccessfulStatusCodeException : Exception
    {
        public HttpUnsuccessfulStatusCodeException(string message, string responseBody) : base(message)
        {
            ResponseBody = responseBody;
        }

        public string ResponseBody { get; }
    }
}
