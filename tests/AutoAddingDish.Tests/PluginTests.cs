/*
 * Tests that run AutoAddingDishPlugin against the TestHost. Each test first calls TestHost.Start,
 * which resets the plugin settings and clears the static rule list, and may then start
 * PluginStorage on port 58080 to serve records.json. Only after that does it construct the plugin
 * and check its behaviour. Said returns the host output and clears it, so each assertion sees only
 * what was written since the previous call.
 */
using Get.AutoAddingDishData.DTOs;
using Get.Plugin.Front.AutoAddingDish;
using Get.Plugin.Front.AutoAddingDish.Services;
using Newtonsoft.Json;
using Resto.Front.Api;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace AutoAddingDish.Tests
{
    /// <summary>
    /// The plugin as the host starts it, with the plugin-storage stand-in on 127.0.0.1.
    /// </summary>
    public class PluginTests
    {
        /// <summary>
        /// The port here must match the one passed to PluginStorage.Program.Start, or the plugin
        /// cannot reach storage.
        /// </summary>
        private const string StorageUrl = "http://127.0.0.1:58080/api/data/";
        /// <summary>
        /// Read once from records.json in the working directory; the tests expect five rules to
        /// load from it.
        /// </summary>
        private static readonly List<SettingsResponse> Records = JsonConvert.DeserializeObject<List<SettingsResponse>>(File.ReadAllText("records.json"));

        [Fact]
        public void PluginStartsWithTheStoredRulesAndDisposeEndsEverything()
        {
            var host = TestHost.Start(StorageUrl);
            using (PluginStorage.Program.Start(58080, Records))
            {
                var plugin = new AutoAddingDishPlugin();
                Assert.Contains("Плагин успешно запущен!", host.Said());
                // Two Burgers billed give a Sauce amount of 2, so the rule adds one Sauce per
                // Burger.
                Assert.Equal(5, OrdersHandler.AutoAddingDishes.Count);
                var order = host.OpenOrder("Hall");
                host.AddItem(order, host.Product("Burger"), null, 2);
                host.Bill(order);
                Assert.Equal(2, order.Amount("Sauce"));

                // After Dispose, one more Burger is billed and Sauce stays at 2, which shows the
                // order handling has stopped.
                plugin.Dispose();
                Assert.Empty(host.PluginsMenu);
                host.AddItem(order, host.Product("Burger"), null, 1);
                host.Bill(order);
                Assert.Equal(2, order.Amount("Sauce"));
            }
        }

        [Fact]
        public void MenuButtonReloadsTheListAndAFailedLoadKeepsIt()
        {
            var host = TestHost.Start(StorageUrl);
            // The plugin is built before storage starts, so its first load fails and the test
            // asserts both messages.
            var plugin = new AutoAddingDishPlugin();
            var said = host.Said();
            Assert.Contains("Отсутствует связь с сервером.", said);
            Assert.Contains("Автодобавляемые блюда не найдены", said);
            using (PluginStorage.Program.Start(58080, Records))
            {
                host.PressPluginsMenuButton(0);
                Assert.Contains("Список автодобавляемых блюд успешно обновлен", host.Said());
                Assert.Equal(5, OrdersHandler.AutoAddingDishes.Count);

                // Settings JSON with another companyId makes the reload fail.
                host.PluginSettings.Values.Single().TextBoxes[0].Value = "{\"companyId\": \"00000000-0000-0000-0000-000000000001\"}";
                host.PressPluginsMenuButton(0);
                Assert.Contains("Ошибка при обновлении автодобавляемых блюд", host.Said());

                // Clearing the text boxes leaves no registration, so the reload fails again but
                // the count stays at 5, showing that a failed load keeps the old list.
                host.PluginSettings.Values.Single().TextBoxes.Clear();
                host.PressPluginsMenuButton(0);
                said = host.Said();
                Assert.Contains("No Registration found", said);
                Assert.Contains("Ошибка при обновлении автодобавляемых блюд", said);
                Assert.Equal(5, OrdersHandler.AutoAddingDishes.Count);
            }
            plugin.Dispose();
        }

        [Fact]
        public void TimerSettingOfZeroWarnsAndLoadsNothing()
        {
            var host = TestHost.Start(StorageUrl, timerMinutes: 0);
            using (PluginStorage.Program.Start(58080, Records))
            {
                var plugin = new AutoAddingDishPlugin();
                var said = host.Said();
                Assert.Contains("Таймер синхронизации автодобавления блюд не запущен", said);
                Assert.Contains("Автодобавляемые блюда не найдены", said);
                // With a zero timer the list stays null even though storage is running.
                Assert.Null(OrdersHandler.AutoAddingDishes);
                plugin.Dispose();
            }
        }

        [Fact]
        public void StartErrorShowsAnErrorAndShutsThePluginDown()
        {
            var host = TestHost.Start(timerMinutes: 0);
            // Overwriting the setting after Start makes the constructor fail, so the host receives
            // a shutdown request.
            Get.Plugin.Front.AutoAddingDish.Properties.Settings.Default["IncludedOrderTypes"] = null;
            var plugin = new AutoAddingDishPlugin();
            var said = host.Said();
            Assert.Contains("Ошибка при запуске плагина!", said);
            Assert.Contains("[shutdown]", said);
            plugin.Dispose();
        }
    }
}
