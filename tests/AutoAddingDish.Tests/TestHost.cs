using Get.Plugin.Front.AutoAddingDish.Properties;
using Get.Plugin.Front.AutoAddingDish.Services;
using Resto.Front.Api;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Orders;
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using Xunit;

// The plugin keeps its rules, container and settings in statics, as in the host.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AutoAddingDish.Tests
{
    /// <summary>
    /// The host stand-in filled from the example's data, with the plugin's settings for a test.
    /// </summary>
    internal static class TestHost
    {
        public static FrontHost Start(string apiUrl = "http://127.0.0.1:58081/api/data/", int timerMinutes = 10, params string[] includedOrderTypes)
        {
            var host = FrontHost.Load("host-data.json");
            host.Out = new StringWriter();
            PluginContext.Host = host;
            var orderTypes = new StringCollection();
            orderTypes.AddRange(includedOrderTypes.Length == 0 ? new[] { "*" } : includedOrderTypes);
            Settings.Default["IncludedOrderTypes"] = orderTypes;
            Settings.Default["AutoUpdateSettingsTimeoutMinutes"] = timerMinutes;
            Settings.Default["ApiUrl"] = apiUrl;
            OrdersHandler.AutoAddingDishes = null;
            return host;
        }

        public static Product Product(this FrontHost host, string name) => host.Products.First(p => p.Name == name);

        public static ProductSize Size(this FrontHost host, string name) => host.Scales[0].Sizes.First(s => s.Name == name);

        public static Order OpenOrder(this FrontHost host, string orderType) => host.OpenOrder(host.OrderTypes.FirstOrDefault(t => t.Name == orderType));

        /// <summary>
        /// The live amount of a product in the order.
        /// </summary>
        public static decimal Amount(this IOrder order, string product)
            => order.Items.OfType<IOrderProductItem>().Where(i => !i.Deleted && i.Product.Name == product).Sum(i => i.Amount);

        /// <summary>
        /// What the host has shown staff and logged since the last call.
        /// </summary>
        public static string Said(this FrontHost host)
        {
            var said = host.Out.ToString();
            host.Out = new StringWriter();
            return said;
        }
    }
}
