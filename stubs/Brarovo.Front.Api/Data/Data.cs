// Stand-in for the POS SDK's data types (Brarovo.Front.Api.Data.*): the members the project reads, with plain
// classes behind them that the POS stand-in fills from its JSON data.
using System;
using System.Collections.Generic;
using System.Linq;
using Brarovo.Front.Api.Data.Assortment;
using Brarovo.Front.Api.Data.Common;

namespace Brarovo.Front.Api.Data.Common
{
    public interface IEntity
    {
        Guid Id { get; }
    }

    public enum EntityEventType
    {
        Created,
        Updated,
        Removed
    }

    public class EntityChangedEventArgs<TEntity> : EventArgs
    {
        public EntityChangedEventArgs(TEntity entity, EntityEventType eventType)
        {
            Entity = entity;
            EventType = eventType;
        }

        public TEntity Entity { get; }
        public EntityEventType EventType { get; }
    }
}

namespace Brarovo.Front.Api.Data.Organization
{
    public interface ITerminal : IEntity
    {
        string Name { get; }
    }

    public interface ITerminalsGroup
    {
        ITerminal MainTerminal { get; }
    }

    public class Terminal : ITerminal
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public string Name { get; set; }
    }

    public class TerminalsGroup : ITerminalsGroup
    {
        public ITerminal MainTerminal { get; set; }
    }
}

namespace Brarovo.Front.Api.Data.Assortment
{
    public interface IProduct : IEntity
    {
        string Number { get; }
        string Name { get; }
        string KitchenName { get; }
        string FastCode { get; }
    }

    public interface IProductSize
    {
        string Name { get; }
        int MenuIndex { get; }
        string KitchenName { get; }
    }

    public interface IProductGroup : IEntity
    {
        string Name { get; }
        string FastCode { get; }
    }

    public class Product : IProduct
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public string Number { get; set; }
        public string Name { get; set; }
        public string KitchenName { get; set; }
        public string FastCode { get; set; }
        /// <summary>The group the product belongs to (what TryGetParentByProduct answers).</summary>
        public ProductGroup Parent { get; set; }
    }

    public class ProductSize : IProductSize
    {
        public string Name { get; set; }
        public int MenuIndex { get; set; }
        public string KitchenName { get; set; }
    }

    public class ProductGroup : IProductGroup
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public string Name { get; set; }
        public string FastCode { get; set; }
    }
}

namespace Brarovo.Front.Api.Data.Kitchen
{
    public interface IOrderType
    {
        string Name { get; }
        OrderServiceTypes OrderServiceType { get; }
    }

    public interface IKitchenOrderItem : IEntity
    {
        decimal Amount { get; }
        bool Deleted { get; }
    }

    public interface IKitchenOrderModifierItem : IKitchenOrderItem
    {
        IProduct Product { get; }
        bool IsSeparate { get; }
    }

    public interface IZeroAmountModifierData
    {
        IProduct Product { get; }
    }

    public interface IKitchenOrderProductItem : IKitchenOrderItem
    {
        IProduct Product { get; }
        IProductSize Size { get; }
        DateTime PrintTime { get; }
        IReadOnlyList<IKitchenOrderModifierItem> Modifiers { get; }
        IReadOnlyList<IZeroAmountModifierData> ZeroAmountModifiersData { get; }
    }

    public interface IKitchenOrder : IEntity
    {
        int Number { get; }
        int Revision { get; }
        string ExternalNumber { get; }
        bool IsExternal { get; }
        string OriginName { get; }
        IOrderType OrderType { get; }
        Guid? GroupKitchenOrderId { get; }
        Guid? BaseOrderId { get; }
        int CookingPriority { get; }
        IReadOnlyList<IKitchenOrderItem> Items { get; }
    }

    public class OrderType : IOrderType
    {
        public string Name { get; set; }
        public OrderServiceTypes OrderServiceType { get; set; }
        public override string ToString() => Name ?? OrderServiceType.ToString();
    }

    public class KitchenOrderModifierItem : IKitchenOrderModifierItem
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public decimal Amount { get; set; }
        public bool Deleted { get; set; }
        public bool IsSeparate { get; set; }
        public Product Product { get; set; }
        IProduct IKitchenOrderModifierItem.Product => Product;
    }

    public class ZeroAmountModifierData : IZeroAmountModifierData
    {
        public Product Product { get; set; }
        IProduct IZeroAmountModifierData.Product => Product;
    }

    public class KitchenOrderProductItem : IKitchenOrderProductItem
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public decimal Amount { get; set; }
        public bool Deleted { get; set; }
        public DateTime PrintTime { get; set; }
        public Product Product { get; set; }
        public ProductSize Size { get; set; }
        public List<KitchenOrderModifierItem> Modifiers { get; set; } = new List<KitchenOrderModifierItem>();
        public List<ZeroAmountModifierData> ZeroAmountModifiersData { get; set; } = new List<ZeroAmountModifierData>();
        IProduct IKitchenOrderProductItem.Product => Product;
        IProductSize IKitchenOrderProductItem.Size => Size;
        IReadOnlyList<IKitchenOrderModifierItem> IKitchenOrderProductItem.Modifiers => Modifiers;
        IReadOnlyList<IZeroAmountModifierData> IKitchenOrderProductItem.ZeroAmountModifiersData => ZeroAmountModifiersData;
    }

    public class KitchenOrder : IKitchenOrder
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public int Number { get; set; }
        public int Revision { get; set; }
        public string ExternalNumber { get; set; }
        public bool IsExternal { get; set; }
        public string OriginName { get; set; }
        public OrderType OrderType { get; set; } = new OrderType();
        public Guid? GroupKitchenOrderId { get; set; }
        public Guid? BaseOrderId { get; set; }
        public int CookingPriority { get; set; }
        public List<KitchenOrderProductItem> Items { get; set; } = new List<KitchenOrderProductItem>();
        IOrderType IKitchenOrder.OrderType => OrderType;
        IReadOnlyList<IKitchenOrderItem> IKitchenOrder.Items => Items.Cast<IKitchenOrderItem>().ToList();
    }
}
