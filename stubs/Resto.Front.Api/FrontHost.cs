// Stand-in for the POS host, in memory: it keeps the assortment, order types, removal types,
// orders, plugin settings and the plugins menu, raises the order notifications, and writes staff
// messages and the log to Out, where a person sees them. Like the host, it refuses a change made
// through an order fetched before the order's last change.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Data.Settings;
using Resto.Front.Api.Editors;
using Resto.Front.Api.UI;

namespace Resto.Front.Api
{
    public class FrontHost : IOperationService, ILog, INotificationService, IIntegrationService
    {
        private class Credentials : ICredentials { }

        private readonly ICredentials _credentials = new Credentials();
        private readonly Subject<(IOrder, IViewManager, IOperationService)> _beforeOrderBill = new();
        private readonly Subject<(IOrder, IViewManager, IOperationService)> _navigatingToPaymentScreen = new();

        public TextWriter Out { get; set; } = Console.Out;
        public List<Product> Products { get; set; } = new();
        public List<ProductScale> Scales { get; set; } = new();
        public List<OrderType> OrderTypes { get; set; } = new();
        public List<RemovalType> RemovalTypes { get; set; } = new();
        /// <summary>
        /// Keyed by the plugin's assembly GUID.
        /// </summary>
        public Dictionary<Guid, PluginSettings> PluginSettings { get; set; } = new();
        public Dictionary<string, string> CustomData { get; set; } = new();
        public List<Order> Orders { get; } = new();
        public List<PluginsMenuButton> PluginsMenu { get; } = new();

        /// <summary>
        /// Reads the assortment, order types, removal types and plugin settings from a JSON file.
        /// </summary>
        public static FrontHost Load(string path) => JsonConvert.DeserializeObject<FrontHost>(File.ReadAllText(path), new StringEnumConverter());

        // What staff do at the front.

        /// <summary>
        /// An order whose type serves delivery is a delivery order; a null type opens an order without one.
        /// </summary>
        public Order OpenOrder(OrderType orderType)
        {
            var order = orderType?.OrderServiceType == OrderServiceTypes.Delivery ? new DeliveryOrder() : new Order();
            order.Number = Orders.Count + 1;
            order.OrderType = orderType;
            Orders.Add(order);
            return order;
        }

        public IOrderProductItem AddItem(IOrder order, IProduct product, IProductSize size, decimal amount)
        {
            var session = CreateEditSession();
            var added = session.AddOrderProductItem(amount, product, order, order.Guests[0], size, OrderItemCourse.Undefined);
            return SubmitChanges(session, _credentials).Get(added);
        }

        public void PrintItems(IOrder order)
        {
            foreach (var item in ((Order)order).Items.Where(i => i.PrintTime == null))
                item.PrintTime = DateTime.Now;
        }

        /// <summary>
        /// Both notifications pass a null view manager, unlike the host, which gives handlers one
        /// to show dialogs with; a handler that uses it throws here.
        /// </summary>
        public void Bill(IOrder order) => _beforeOrderBill.OnNext((order, null, this));

        public void GoToPayment(IOrder order) => _navigatingToPaymentScreen.OnNext((order, null, this));

        /// <summary>
        /// A pressed button gets a null view manager and receipt printer, unlike the host, which
        /// passes both.
        /// </summary>
        public void PressPluginsMenuButton(int index) => PluginsMenu[index].OnPressed((null, null));

        /// <summary>
        /// Only writes the reason to Out and leaves the plugin running, unlike the host, which
        /// unloads the plugin.
        /// </summary>
        public void Shutdown(string reason) => Write("shutdown", reason);

        private void Write(string kind, string text) => Out.WriteLine($"[{kind}] {text}");

        /// <summary>
        /// A change is refused through an order handed out before the order's last change.
        /// </summary>
        private static void Change(IOrder order, Action<Order> change)
        {
            var live = order as Order ?? ((OrderView)order).Live;
            if (order is OrderView view && view.Revision != live.Revision)
                throw new InvalidOperationException($"Order {live.Number} is outdated.");
            change(live);
            live.Revision++;
        }

        private static OrderProductItem Unprinted(IOrderRootItem item)
        {
            var productItem = (OrderProductItem)item;
            return productItem.PrintTime == null ? productItem : throw new InvalidOperationException("A printed item is removed only with a removal type.");
        }

        // ILog, INotificationService, IIntegrationService

        public void Info(string text) => Write("log info", text);
        public void Warn(string text) => Write("log warn", text);
        public void Error(string text, Exception exception) => Write("log error", exception == null ? text : $"{text} {exception}");

        public IObservable<(IOrder, IViewManager, IOperationService)> BeforeOrderBill => _beforeOrderBill;
        public IObservable<(IOrder, IViewManager, IOperationService)> NavigatingToPaymentScreen => _navigatingToPaymentScreen;

        public PluginSettings GetPluginSettings(Guid pluginId) => PluginSettings.TryGetValue(pluginId, out var settings) ? settings : null;

        // IOperationService

        public void AddErrorMessage(string text, string source) => Write("error", $"{source}: {text}");
        public void AddWarningMessage(string text, string source) => Write("warning", $"{source}: {text}");
        public void AddNotificationMessage(string text, string source) => Write("notification", $"{source}: {text}");

        public IDisposable AddButtonToPluginsMenu(string caption, Action<(IViewManager, IReceiptPrinter)> onPressed)
        {
            var button = new PluginsMenuButton { Caption = caption, OnPressed = onPressed };
            PluginsMenu.Add(button);
            return Disposable.Create(() => PluginsMenu.Remove(button));
        }

        public string TryGetCustomData(string key) => CustomData.TryGetValue(key, out var value) ? value : null;
        public IEnumerable<OrderType> GetOrderTypes() => OrderTypes;
        public ICredentials GetDefaultCredentials() => _credentials;
        public IOrder GetOrderById(Guid orderId) => new OrderView(Orders.First(o => o.Id == orderId));
        public IEnumerable<IProduct> GetActiveProducts() => Products;
        public IEnumerable<RemovalType> GetActiveRemovalTypes() => RemovalTypes;
        public IEnumerable<ProductScale> GetProductScales() => Scales;
        public IReadOnlyList<IProductSize> GetProductScaleSizes(ProductScale scale) => Scales.First(s => s.Id == scale.Id).Sizes;
        public IEditSession CreateEditSession() => new EditSession();

        public SubmittedEntities SubmitChanges(IEditSession session, ICredentials credentials)
        {
            var added = ((EditSession)session).Added;
            foreach (var item in added)
                Change(item.Order, order => order.Items.Add(item.Item));
            return new SubmittedEntities();
        }

        public void DeleteOrderItem(IOrder order, IOrderRootItem item, ICredentials credentials) => Change(order, _ => Unprinted(item).Deleted = true);

        public void DeletePrintedOrderItems(string reason, WriteoffOptions writeoffOptions, IOrder order, IEnumerable<IOrderRootItem> items, ICredentials credentials)
        {
            Change(order, _ =>
            {
                foreach (OrderProductItem item in items)
                    item.Deleted = true;
            });
            Write("removal", $"order {order.Number}: {reason} ({writeoffOptions.RemovalType.Name})");
        }

        public void ChangeOrderCookingItemAmount(decimal amount, IOrderProductItem item, IOrder order, ICredentials credentials) => Change(order, _ => Unprinted(item).Amount = amount);

        public void AddOrderExternalData(string key, string value, bool visibleForUser, IOrder order, ICredentials credentials) => Change(order, live => live.ExternalData[key] = value);
    }
}
