/*
 * Disposable service contract that looks up kitchen order data by order id.
 */
using Brarovo.Front.Api.IxleMex.Domain.Models;
using System;

namespace Brarovo.Front.Api.IxleMex.Domain.Contracts
{
    public interface IBalancerNotificationService : IDisposable
    {
        KitchenOrderData GetKithenOrderData(Guid orderId);
    }
}
