/*
 * Serves as the plugin entry point. The constructor reads the assembly GUID into a shared static
 * field, sets up the dependency container, and starts a timer service resolved from it. It then
 * bundles that timer with a new OrdersHandler so both are released together, waits five seconds,
 * and warns if the shared auto-adding dish list is still empty. Any exception during startup is
 * logged and shown, and the plugin is shut down. Dispose releases the bundled objects first and
 * the container last.
 */
using Get.Plugin.Front.AutoAddingDish.Core;
using Get.Plugin.Front.AutoAddingDish.Interfaces;
using Get.Plugin.Front.AutoAddingDish.Services;
using Resto.Front.Api;
using Resto.Front.Api.Attributes;
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Get.Plugin.Front.AutoAddingDish
{
    [PluginLicenseModuleId(21016318)]
    public class AutoAddingDishPlugin : IFrontPlugin
    {
        private readonly CompositeDisposable _subscriptions;

        /// <summary>
        /// GeneralSettingsLoader reads this static field to look up this plugin's settings, so it
        /// must be set before any settings load runs.
        /// </summary>
        public static Guid AssemblyId;

        public AutoAddingDishPlugin()
        {
            try
            {
                var assemblyAttribute = Assembly.GetExecutingAssembly().GetCustomAttribute<GuidAttribute>();
                // When the GUID attribute cannot be parsed, the user sees an error message but
                // construction still continues.
                if (Guid.TryParse(assemblyAttribute.Value, out Guid assemblyId) == false)
                {
                    PluginContext.Operations.AddErrorMessage("Failed loading - please, contact support", "AutoAddingDishPlugin");
                }
                AutoAddingDishPlugin.AssemblyId = assemblyId;

                // Initialize has to run before ResolveService, because the timer is resolved from
                // the container.
                DependencyInjectionContainer.Initialize();
                var updateAutoAddingPackagingTimer = DependencyInjectionContainer.ResolveService<IUpdateAutoAddingPackagingTimer>();
                updateAutoAddingPackagingTimer.Start();

                // Disposing this composite later disposes both the handler and the timer.
                _subscriptions = new CompositeDisposable
                {
                    new OrdersHandler(),
                    updateAutoAddingPackagingTimer
                };

                PluginContext.Operations.AddNotificationMessage("Плагин успешно запущен!", "AutoAddingDishPlugin");

                // This blocks the constructor so that the shared dish list has a chance to be
                // filled before the check below reads it.
                System.Threading.Thread.Sleep(5000); //необходимо подождать загрузку данных о плагине

                // Проверяем, что автодобавляемые блюда были считаны правильно
                if (OrdersHandler.AutoAddingDishes == null || !OrdersHandler.AutoAddingDishes.Any())
                {
                    PluginContext.Log.Warn("No auto adding dishes found in plugin storage!");
                    PluginContext.Operations.AddWarningMessage("Автодобавляемые блюда не найдены", "AutoAddingDishPlugin");
                }
            }
            catch (Exception ex)
            {
                // When an exception reaches this point, _subscriptions may never have been
                // assigned. That is why Dispose uses a null-conditional call.
                PluginContext.Log.Error("Got error in trying to construct plugin instance, plugin will be shutdown",
                    ex);
                PluginContext.Operations.AddErrorMessage("Ошибка при запуске плагина!", "AutoAddingDishPlugin");
                PluginContext.Shutdown(ex.Message);
            }
        }

        #region IDisposable Members

        /// <summary>
        /// Освобождение ресурсов плагина.
        /// Метод вызывается при отключении плагина в системе.
        /// Используется для правильного отключения и освобождения используемых плагином ресурсов.
        /// </summary>
        public void Dispose()
        {
            _subscriptions?.Dispose();

            // The container is disposed after the subscriptions, so the timer it handed out is
            // released before the container itself.
            DependencyInjectionContainer.Dispose();
        }

        #endregion IDisposable Members
    }
}
