/*
 * Contract for a disposable kitchen-order service that also takes order updates and deletions,
 * raises events on order changes and errors, builds the fries order view, bumps orders by id and
 * can be activated or deactivated.
 */
using Brarovo.Front.Api.IxleMex.Common.Models;
using Brarovo.Front.Api.IxleMex.Domain.Services;
using System;

namespace Brarovo.Front.Api.IxleMex.Domain.Contracts
{
    public interface IKitchenOrdersService : IUpdaterOrdersService, IDisposable
    {
        event KitchenOrdersService.KitchenOrdersChangedEventHandler KitchenOrdersChanged;

        event EventHandler<string> KitchenOrdersErrorEvent;

        event EventHandler<bool> OldOrdersErrorEvent;

        FriesOrdersView GetFriesOrdersView();

        void BumpOrder(Guid bumpId);

        void Activate();

        void Deactivate();
    }
}
