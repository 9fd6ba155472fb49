// Stand-in for the host's plugin API (Resto.Front.Api), which no registry serves: only the
// members that the plugin calls, written from its callers. FrontHost does the host's work in memory.
using System;
using System.Collections.Generic;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Data.Settings;
using Resto.Front.Api.Editors;

namespace Resto.Front.Api
{
    public interface IFrontPlugin : IDisposable { }

    public interface IViewManager { }

    public interface IReceiptPrinter { }

    public interface ILog
    {
        void Info(string text);
        void Warn(string text);
        void Error(string text, Exception exception);
    }

    public interface INotificationService
    {
        IObservable<(IOrder, IViewManager, IOperationService)> BeforeOrderBill { get; }
        IObservable<(IOrder, IViewManager, IOperationService)> NavigatingToPaymentScreen { get; }
    }

    public interface IIntegrationService
    {
        /// <summary>
        /// Null when the host holds no settings for this plugin id.
        /// </summary>
        PluginSettings GetPluginSettings(Guid pluginId);
    }

    public interface IOperationService
    {
        void AddErrorMessage(string text, string source);
        void AddWarningMessage(string text, string source);
        void AddNotificationMessage(string text, string source);
        IDisposable AddButtonToPluginsMenu(string caption, Action<(IViewManager, IReceiptPrinter)> onPressed);
        string TryGetCustomData(string key);
        IEnumerable<OrderType> GetOrderTypes();
        ICredentials GetDefaultCredentials();
        IOrder GetOrderById(Guid orderId);
        IEnumerable<IProduct> GetActiveProducts();
        IEnumerable<RemovalType> GetActiveRemovalTypes();
        IEnumerable<ProductScale> GetProductScales();
        IReadOnlyList<IProductSize> GetProductScaleSizes(ProductScale scale);
        IEditSession CreateEditSession();
        SubmittedEntities SubmitChanges(IEditSession session, ICredentials credentials);
        void DeleteOrderItem(IOrder order, IOrderRootItem item, ICredentials credentials);
        void DeletePrintedOrderItems(string reason, WriteoffOptions writeoffOptions, IOrder order, IEnumerable<IOrderRootItem> items, ICredentials credentials);
        void ChangeOrderCookingItemAmount(decimal amount, IOrderProductItem item, IOrder order, ICredentials credentials);
        void AddOrderExternalData(string key, string value, bool visibleForUser, IOrder order, ICredentials credentials);
    }

    public static class PluginContext
    {
        /// <summary>
        /// Set by the host before it creates a plugin.
        /// </summary>
        public static FrontHost Host { get; set; }
        public static IOperationService Operations => Host;
        public static ILog Log => Host;
        public static INotificationService Notifications => Host;
        public static IIntegrationService Integration => Host;
        public static void Shutdown(string reason) => Host.Shutdown(reason);
    }
}

namespace Resto.Front.Api.Attributes
{
    /// <summary>
    /// The host's licence check names the module; this stand-in checks no licence.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PluginLicenseModuleIdAttribute : Attribute
    {
        public PluginLicenseModuleIdAttribute(int moduleId) { }
    }
}

namespace Resto.Front.Api.UI
{
    public class PluginsMenuButton
    {
        public string Caption { get; set; }
        public Action<(IViewManager, IReceiptPrinter)> OnPressed { get; set; }
    }
}

namespace Resto.Front.Api.Extensions
{
    public static class OperationServiceExtensions
    {
        /// <summary>
        /// Null when the order holds no data under this key.
        /// </summary>
        public static string TryGetOrderExternalDataByKey(this IOperationService operations, IOrder order, string key)
            => order.ExternalData.TryGetValue(key, out var value) ? value : null;
    }
}
