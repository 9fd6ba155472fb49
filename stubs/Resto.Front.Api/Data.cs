// Stand-in for the host's plugin API (Resto.Front.Api): the data that the plugin reads, as plain
// classes that the in-memory FrontHost fills and changes.
using System;
using System.Collections.Generic;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Orders;

namespace Resto.Front.Api.Data.Assortment
{
    public interface IProduct
    {
        Guid Id { get; }
        string Name { get; }
        bool UseBalanceForSell { get; }
        ProductScale Scale { get; }
        /// <summary>
        /// Null unless the product is made from a template.
        /// </summary>
        string Template { get; }
    }

    public interface IProductSize
    {
        Guid Id { get; }
    }

    public class Product : IProduct
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public bool UseBalanceForSell { get; set; }
        /// <summary>
        /// Names the scale by its id; the host keeps the scale's sizes.
        /// </summary>
        public ProductScale Scale { get; set; }
        public string Template { get; set; }
    }

    public class ProductScale
    {
        public Guid Id { get; set; }
        public List<ProductSize> Sizes { get; set; } = new();
    }

    public class ProductSize : IProductSize
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
    }
}

namespace Resto.Front.Api.Data.Orders
{
    public enum OrderServiceTypes
    {
        Common,
        Banquet,
        Delivery,
    }

    public enum OrderItemCourse
    {
        Undefined,
    }

    public class OrderType
    {
        public string Name { get; set; }
        public OrderServiceTypes OrderServiceType { get; set; }
    }

    public class OrderGuest { }

    public interface IOrder
    {
        Guid Id { get; }
        int Number { get; }
        /// <summary>
        /// Null for an order without a type.
        /// </summary>
        OrderType OrderType { get; }
        /// <summary>
        /// Deleted items stay, marked Deleted.
        /// </summary>
        IReadOnlyList<IOrderRootItem> Items { get; }
        IReadOnlyList<OrderGuest> Guests { get; }
        IReadOnlyDictionary<string, string> ExternalData { get; }
    }

    public interface IDeliveryOrder : IOrder { }

    public interface IOrderRootItem
    {
        bool Deleted { get; }
    }

    public interface IOrderProductItem : IOrderRootItem
    {
        Guid Id { get; }
        IProduct Product { get; }
        decimal Amount { get; }
        /// <summary>
        /// Null for a product without sizes.
        /// </summary>
        IProductSize Size { get; }
        /// <summary>
        /// Null until the item is printed.
        /// </summary>
        DateTime? PrintTime { get; }
    }

    public class Order : IOrder
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public int Number { get; set; }
        public OrderType OrderType { get; set; }
        public List<OrderProductItem> Items { get; } = new();
        public List<OrderGuest> Guests { get; } = new() { new OrderGuest() };
        public Dictionary<string, string> ExternalData { get; } = new();
        IReadOnlyList<IOrderRootItem> IOrder.Items => Items;
        IReadOnlyList<OrderGuest> IOrder.Guests => Guests;
        IReadOnlyDictionary<string, string> IOrder.ExternalData => ExternalData;
        /// <summary>
        /// Moves on with each change to the order.
        /// </summary>
        internal int Revision { get; set; }
    }

    /// <summary>
    /// An order as GetOrderById hands it out, at the revision it had then.
    /// </summary>
    internal class OrderView : IOrder
    {
        public OrderView(Order live)
        {
            Live = live;
            Revision = live.Revision;
        }

        public Order Live { get; }
        public int Revision { get; }
        public Guid Id => Live.Id;
        public int Number => Live.Number;
        public OrderType OrderType => Live.OrderType;
        public IReadOnlyList<IOrderRootItem> Items => Live.Items;
        public IReadOnlyList<OrderGuest> Guests => Live.Guests;
        public IReadOnlyDictionary<string, string> ExternalData => Live.ExternalData;
    }

    public class DeliveryOrder : Order, IDeliveryOrder { }

    public class OrderProductItem : IOrderProductItem
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public IProduct Product { get; set; }
        public decimal Amount { get; set; }
        public IProductSize Size { get; set; }
        public DateTime? PrintTime { get; set; }
        public bool Deleted { get; set; }
    }
}

namespace Resto.Front.Api.Data.Organization
{
    public enum WriteoffType
    {
        None,
    }

    public class RemovalType
    {
        public string Name { get; set; }
        public WriteoffType WriteoffType { get; set; }
    }

    public class WriteoffOptions
    {
        public RemovalType RemovalType { get; private set; }

        public static WriteoffOptions WithoutWriteoff(RemovalType removalType) => new() { RemovalType = removalType };
    }
}

namespace Resto.Front.Api.Data.Security
{
    public interface ICredentials { }
}

namespace Resto.Front.Api.Data.Settings
{
    public abstract class Setting
    {
        public string Key { get; set; }
    }

    public class TextBox : Setting
    {
        public string Value { get; set; }
    }

    public class PluginSettings
    {
        public List<TextBox> TextBoxes { get; set; } = new();
        public IEnumerable<Setting> GetSettings() => TextBoxes;
    }
}

namespace Resto.Front.Api.Editors
{
    public interface IEditSession
    {
        NewOrderProductItem AddOrderProductItem(decimal amount, IProduct product, IOrder order, OrderGuest guest, IProductSize size, OrderItemCourse productItemCourse);
    }

    /// <summary>
    /// An item that the session adds to its order when it is submitted.
    /// </summary>
    public class NewOrderProductItem
    {
        internal IOrder Order { get; set; }
        internal OrderProductItem Item { get; set; }
    }

    public class EditSession : IEditSession
    {
        internal List<NewOrderProductItem> Added { get; } = new();

        public NewOrderProductItem AddOrderProductItem(decimal amount, IProduct product, IOrder order, OrderGuest guest, IProductSize size, OrderItemCourse productItemCourse)
        {
            var added = new NewOrderProductItem { Order = order, Item = new OrderProductItem { Product = product, Amount = amount, Size = size } };
            Added.Add(added);
            return added;
        }
    }

    /// <summary>
    /// What a submitted session added.
    /// </summary>
    public class SubmittedEntities
    {
        public IOrderProductItem Get(NewOrderProductItem added) => added.Item;
    }
}
