// Example host: plays the POS host's part. It fills the in-memory host stand-in from
// host-data.json, creates the plugin as the host would, and takes commands from standard input
// until its end, where it disposes the plugin. Type "help" for the commands.
using Get.Plugin.Front.AutoAddingDish;
using Resto.Front.Api;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using System;
using System.IO;
using System.Linq;

namespace ExampleHost
{
    public static class Program
    {
        private const string Help = @"open [order type]          open an order of that type (none: an order without a type)
add <product> <amount> [size]  add an item to the open order
delete <item number>       delete an unprinted item, or a printed one without write-off
print                      mark the order's items printed
bill                       go to the bill
pay                        go to payment
button [number]            press a plugins-menu button (the first by default)
show                       show the order";

        public static void Main(string[] args)
        {
            // host-data.json is read from the program's own folder, not the working directory, so
            // the example runs from anywhere.
            var host = FrontHost.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "host-data.json"));
            PluginContext.Host = host;
            var plugin = new AutoAddingDishPlugin();
            // Null until the first "open"; before that, Show and the item commands fail with
            // NullReferenceException, which the catch reports.
            Order order = null;
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                // Runs of spaces give no empty words, and a blank line gives no words at all, so
                // it falls to case null and does nothing.
                var words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                try
                {
                    switch (words.FirstOrDefault())
                    {
                        case null:
                            break;
                        case "open":
                            // The type name is matched regardless of case, and an unknown one
                            // makes First throw; words after the name are ignored, so a name with
                            // a space can't be typed.
                            order = host.OpenOrder(words.Length > 1 ? host.OrderTypes.First(t => t.Name.Equals(words[1], StringComparison.OrdinalIgnoreCase)) : null);
                            Console.WriteLine($"Order {order.Number} ({order.OrderType?.Name ?? "no type"}) is open");
                            break;
                        case "add":
                            // Takes "add <product> <amount> [size]": an unknown product makes
                            // First throw and a missing amount fails on words[2], both ending in
                            // the catch.
                            var product = host.Products.First(p => p.Name.Equals(words[1], StringComparison.OrdinalIgnoreCase));
                            // Sizes come from the product's scale and are matched by exact,
                            // case-sensitive name; IProductSize has no Name, hence the cast, and a
                            // product without a scale fails here only when a size is given.
                            var size = words.Length > 3 ? host.GetProductScaleSizes(product.Scale).Cast<ProductSize>().First(s => s.Name == words[3]) : null;
                            // decimal.Parse reads the separator of the current culture, so "1.5"
                            // may be refused where the comma is the separator.
                            host.AddItem(order, product, size, decimal.Parse(words[2]));
                            Show(order);
                            break;
                        case "delete":
                            // Item numbers are 1-based as Show prints them and count deleted
                            // items, which stay in the list; 0 or a number past the end throws.
                            var item = order.Items[int.Parse(words[1]) - 1];
                            // Unprinted items take the plain delete, which refuses printed ones;
                            // printed items go through DeletePrintedOrderItems with the host's
                            // first removal type and no write-off.
                            if (item.PrintTime == null)
                                host.DeleteOrderItem(order, item, host.GetDefaultCredentials());
                            else
                                host.DeletePrintedOrderItems("Deleted by staff", WriteoffOptions.WithoutWriteoff(host.RemovalTypes[0]), order, new[] { item }, host.GetDefaultCredentials());
                            Show(order);
                            break;
                        case "print":
                            host.PrintItems(order);
                            Show(order);
                            break;
                        case "bill":
                            // Bill and pay raise the host's notifications, so Show after them
                            // lists the order as the plugin's handlers left it.
                            host.Bill(order);
                            Show(order);
                            break;
                        case "pay":
                            host.GoToPayment(order);
                            Show(order);
                            break;
                        case "button":
                            // Button numbers are 1-based; a number past the menu throws
                            // ArgumentOutOfRangeException, which the catch reports.
                            host.PressPluginsMenuButton(words.Length > 1 ? int.Parse(words[1]) - 1 : 0);
                            break;
                        case "show":
                            Show(order);
                            break;
                        default:
                            Console.WriteLine(Help);
                            break;
                    }
                }
                catch (Exception ex)
                {
                    // Any failure, whether from parsing, a lookup, a missing order or a change the
                    // host refuses, is reported, and the loop goes on to the next line.
                    Console.WriteLine($"Can't do that: {ex.Message}");
                }
            }
            // Reached only at end of input, so the plugin is disposed once, after the last
            // command.
            plugin.Dispose();
        }

        /// <summary>
        /// Numbers items from 1, as delete expects; deleted items stay listed and marked, and an
        /// item without a size prints nothing where the size goes.
        /// </summary>
        private static void Show(Order order)
        {
            Console.WriteLine($"Order {order.Number} ({order.OrderType?.Name ?? "no type"}):");
            for (var i = 0; i < order.Items.Count; i++)
            {
                var item = order.Items[i];
                Console.WriteLine($"  {i + 1}. {item.Product.Name} {(item.Size as ProductSize)?.Name} x{item.Amount}{(item.PrintTime != null ? " printed" : "")}{(item.Deleted ? " deleted" : "")}");
            }
        }
    }
}
