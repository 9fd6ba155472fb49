/*
 * Subscribes to the front's order events and passes the non-deleted product items of orders whose
 * type the configuration allows to the auto-adding dish service. Delivery orders are handled when
 * moving to the payment screen and all other orders just before the bill, so each order goes
 * through one of the two hooks. A plugins-menu button reloads settings on demand. Processing is
 * skipped while the shared static AutoAddingDishes list is null or empty, and all subscriptions
 * live in one CompositeDisposable released by Dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using Get.AutoAddingDishData.DTOs;
using Resto.Front.Api;
using Get.Plugin.Front.AutoAddingDish.Interfaces;
using Get.Plugin.Front.AutoAddingDish.Core;
using Resto.Front.Api.Data.Orders;

namespace Get.Plugin.Front.AutoAddingDish.Services
{
    public class OrdersHandler: IDisposable
    {
        private const string HandledOrdersCacheKey = "HandledOrders";
        private readonly IPluginLogger _logger;
        private readonly IAutoAddingDishService _autoAddingDishService;
        private readonly CompositeDisposable _subscriptions;
        private readonly IEnumerable<string> _includedOrderTypes;

        public OrdersHandler()
        {
            _logger = DependencyInjectionContainer.ResolveService<IPluginLogger>();
            _autoAddingDishService = DependencyInjectionContainer.ResolveService<IAutoAddingDishService>();
            // Names are lower-cased so later comparisons with order type names ignore case. "*"
            // matches every type, and an empty string stands for orders that have no type.
            _includedOrderTypes = Properties.Settings.Default.IncludedOrderTypes.Cast<string>().Select(o => o.ToLower()).ToList();

            var orderTypeNames = PluginContext.Operations.GetOrderTypes().Select(t => t.Name.ToLower()).ToList();

            // Because && binds tighter than ||, the wildcard only cancels the no-match condition,
            // not the empty-list one. For example, config ["delivery"] against front types
            // ["hall"] warns, while ["*"] does not.
            if (!_includedOrderTypes.Any() || !_includedOrderTypes.Intersect(orderTypeNames).Any() && !_includedOrderTypes.Contains("*"))
            {
                _logger.Warn($"No matching auto-adding order types found in plugin configuration!");
                PluginContext.Operations.AddWarningMessage("Не найдены типы заказов для автодобавляемых блюд", "AutoAddingDishPlugin");
            }

            var disposables = new CompositeDisposable();

            disposables.Add(
                PluginContext.Notifications.NavigatingToPaymentScreen.Subscribe(
                    tuple =>
                    {
                        // Item3 is the operation service that the dish service uses to change the
                        // order. Non-delivery orders are left to the BeforeOrderBill hook below.
                        if (tuple.Item1 is IDeliveryOrder)
                        {
                            HandleAutomaticDishesIfNeeded(tuple.Item1, tuple.Item3);
                        }
                    }));

            disposables.Add(
                PluginContext.Notifications.BeforeOrderBill.Subscribe(
                    tuple =>
                    {
                        if (!(tuple.Item1 is IDeliveryOrder))
                        {
                            HandleAutomaticDishesIfNeeded(tuple.Item1, tuple.Item3);
                        }
                    }));

            // The button's returned handle joins the same composite, so Dispose releases it
            // together with the event subscriptions.
            disposables.Add(
                PluginContext.Operations.AddButtonToPluginsMenu("Обновить список автодобавляемых блюд", OnUpdateAutoAddingDishButtonPressed));

            _subscriptions = disposables;
        }

        private void HandleAutomaticDishesIfNeeded(IOrder order, IOperationService operationService)
        {
            try
            {
                // Until the static list has entries, orders pass through untouched.
                if (AutoAddingDishes == null || !AutoAddingDishes.Any())
                {
                    return;
                }

                var handledOrders = PluginContext.Operations.TryGetCustomData(HandledOrdersCacheKey);

                // With "*" configured, no type check is made. Otherwise an order without a type is
                // accepted only if an empty string is configured, and a typed order only if its
                // lower-cased name is listed.
                if (!_includedOrderTypes.Contains("*"))
                {
                    if (order.OrderType == null && !_includedOrderTypes.Contains(string.Empty))
                    {
                        _logger.Warn($"Order id: {order.Id} number: {order.Number}, can't be handled, because empty order type not contains in included order types in config");
                        return;
                    }

                    if (order.OrderType != null && !_includedOrderTypes.Contains(order.OrderType.Name.ToLower()))
                    {
                        _logger.Warn($"Order id: {order.Id} number: {order.Number}, can't be handled, because order type: '{order.OrderType.Name}' not contains in included order types in config");
                        return;
                    }
                }

                // Orders without a type are looked up as the empty string, so "Delivery" becomes
                // "delivery" and a null type becomes "".
                if (_includedOrderTypes.Any() && _includedOrderTypes.Contains(order.OrderType?.Name.ToLower() ?? string.Empty) || _includedOrderTypes.Contains("*"))
                {
                    // Deleted lines are dropped and only product items are passed on, so other
                    // item kinds never reach the service.
                    _autoAddingDishService.HandleAutomaticDishes(
                        order.Items
                            .Where(i => !i.Deleted).OfType<IOrderProductItem>().ToList(),
                        order.Id,
                        operationService);
                }
            }
            catch (Exception ex)
            {
                // Every exception is caught, so none escapes the notification handler. The user
                // sees a short error, and the details go to the plugin log.
                PluginContext.Operations.AddErrorMessage("Ошибка при добавлении автообновляемого блюда. Подробности смотри в логе плагина", "AutoAddingDishPlugin");
                _logger.Error($"Got error in HandleAutomaticDishesIfNeeded", ex);
            }
        }

        /// <summary>
        /// Static, so every handler instance and any other code see the same list.
        /// </summary>
        public static List<AutoAddingDishItem> AutoAddingDishes;
        private void OnUpdateAutoAddingDishButtonPressed((IViewManager, IReceiptPrinter) context)
        {
            try
            {
                // .Result blocks the menu callback until loading finishes. A false result only
                // skips the success message, and any exception is caught below and logged.
                var settingsLoaded = DependencyInjectionContainer.ResolveService<GeneralSettingsLoader>().LoadSettingsAsync().Result;

                if (settingsLoaded)
                {
                    PluginContext.Operations.AddNotificationMessage("Список автодобавляемых блюд успешно обновлен", "AutoAddingDishPlugin");
                }

                // This check runs after every reload, whether or not it succeeded, so the warning
                // also appears when loading left the list empty.
                if (AutoAddingDishes == null || !AutoAddingDishes.Any())
                {
                    _logger.Warn("No auto adding dishes found in plugin storage!");
                    PluginContext.Operations.AddWarningMessage("Автодобавляемые блюда не найдены", "AutoAddingDishPlugin");
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Got error in OnUpdateAutoAddingDishButtonPressed", ex);
            }
        }
        public void Dispose()
        {
            _subscriptions?.Dispose();
        }
    }
}
