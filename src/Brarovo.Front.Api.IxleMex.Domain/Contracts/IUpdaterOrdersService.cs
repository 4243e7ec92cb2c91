/*
 * Contract that receives kitchen order change events and deletes kitchen orders by an optional id.
 */
using System;
using Brarovo.Front.Api.Data.Common;
using Brarovo.Front.Api.Data.Kitchen;

namespace Brarovo.Front.Api.IxleMex.Domain.Contracts
{
    public interface IUpdaterOrdersService
    {
        void DeleteKitchenOrder(Guid? id);

        void Update(EntityChangedEventArgs<IKitchenOrder> obj);
    }
}
