/*
 * Keeps an order's automatically added dishes in line with the dishes that trigger them. The
 * public entry point loads the order's record of earlier additions from its external data. It then
 * runs per-dish rules and scale-size rules, each of which calls the trigger handler for every
 * matching group of items, and adds fixed per-order dishes. Finally it saves the record back to
 * the order as JSON. The trigger handler compares the current trigger count with the recorded one
 * and adds, adopts or removes items through the same add method. All handlers share one
 * instance-level dictionary, so it must be loaded before they run and saved after.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Get.AutoAddingDishData.DTOs;
using Get.AutoAddingDishData.Enums;
using Get.Plugin.Front.AutoAddingDish.Interfaces;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Editors;
using Resto.Front.Api.Extensions;

namespace Get.Plugin.Front.AutoAddingDish.Services;

public class AutoAddingDishService : IAutoAddingDishService
{
    private readonly IPluginLogger _logger;
    /// <summary>
    /// Taken once at construction and passed to every edit, deletion and external-data write this
    /// service makes.
    /// </summary>
    private readonly Resto.Front.Api.Data.Security.ICredentials _credentials;

    public AutoAddingDishService(IPluginLogger logger)
    {
        _logger = logger;
        _credentials = PluginContext.Operations.GetDefaultCredentials();
    }

    /// <summary>
    /// Syncs one rule against one product's trigger items. It derives the trigger count and target
    /// amount, then uses the entry recorded for the trigger product to choose between first
    /// addition, adopting a manual reduction, adding more, or removing. Any exception is caught
    /// here, shown as a front error message and logged, so one failing rule does not stop the
    /// caller's loop over other rules.
    /// </summary>
    private void HandleAutoAddingByTrigger(
        Guid orderId,
        IOperationService operationService,
        AutoAddingDishItem autoAddingDishRule,
        IEnumerable<IOrderProductItem> triggerDishes)
    {
        try
        {
            var order = PluginContext.Operations.GetOrderById(orderId);

            // Taken from the first item even if it is deleted. Both callers pass only non-empty
            // lists, so the non-null assertion below holds.
            var triggerProductId = triggerDishes.FirstOrDefault()?.Product.Id;
            // Weighed items count as one each, and other items count as their amount rounded up.
            // For example, amounts 1.5 and 2 give 2 + 2 = 4, and a weighed 0.35 gives 1.
            var triggerCount = triggerDishes.Where(c => c.Deleted == false).Sum(i => i.Product.UseBalanceForSell ? 1 : Math.Ceiling(i.Amount));

            var items = order.Items
                .OfType<IOrderProductItem>()
                .ToList();

            var product = PluginContext.Operations
                .GetActiveProducts()
                .FirstOrDefault(p => p.Id == autoAddingDishRule.AddingDishId);
            if (product == null)
            {
                _logger.Warn($"Auto-add product not found (Id={autoAddingDishRule.AddingDishId})");
                return;
            }

            // Quantity of the added dish currently in the order. A size matches when either side
            // has no size, or when both sizes are equal.
            var amountItems = items
                .Where(i => i.Product.Id == autoAddingDishRule.AddingDishId &&
                            i.Deleted == false &&
                            ((i.Size == null || autoAddingDishRule.AddingDishSizeId == null) ||
                             ((i.Size != null && autoAddingDishRule.AddingDishSizeId != null) &&
                              i.Size.Id == autoAddingDishRule.AddingDishSizeId)))
                .Sum(i => i.Amount);

            // Target quantity. With Amount 2 and triggerCount 3, a per-dish rule gives 6 and any
            // other rule gives 2. A zero trigger count gives 0 in both cases.
            var amount =
                autoAddingDishRule.ForEveryDish == true
                    ? autoAddingDishRule.Amount * triggerCount
                    : triggerCount == 0
                        ? 0
                        : autoAddingDishRule.Amount;

            // Entries are keyed by trigger product. A new empty list is stored immediately, so it
            // is serialized even if nothing gets added.
            if (!_autoAddedDishesCache.TryGetValue(triggerProductId!.Value, out var cacheList))
            {
                cacheList = new List<AutoAddedDishInfo>();
                _autoAddedDishesCache[triggerProductId.Value] = cacheList;
            }

            // Size ids are compared with plain equality here, so a null rule size only matches a
            // null recorded size.
            var cachedInfo = cacheList.FirstOrDefault(i =>
                i.AutoAddDishId == autoAddingDishRule.AddingDishId &&
                autoAddingDishRule.AddingDishSizeId == i.AutoAddDishSizeId);

            // Case 1: first time (not cached yet)
            if (cachedInfo == null)
            {
                // An entry is recorded only when the add returned a real item id. A failed or
                // unsupported add therefore leaves no entry, and the next run tries again.
                if (triggerCount > 0 && amount > 0)
                {
                    var addedItemId = AddAutoAddingDish(
                        operationService,
                        orderId,
                        product,
                        autoAddingDishRule.AddingDishSizeId,
                        amount,
                        autoAddingDishRule.Type);

                    if (addedItemId != Guid.Empty)
                    {
                        order = PluginContext.Operations.GetOrderById(orderId);
                        cacheList.Add(new AutoAddedDishInfo
                        {
                            AutoAddDishId = autoAddingDishRule.AddingDishId,
                            AutoAddDishAmount = Math.Max(0, amount),
                            AmountItem = triggerCount,
                            AutoAddDishSizeId = autoAddingDishRule.AddingDishSizeId
                        });
                    }
                }
                return;
            }

            // Case 1.5: Если triggerCount не менялся, но amountItems уменьшилось - возможно пользователь вручную удалил добавленное блюдо
            if (triggerCount == cachedInfo.AmountItem && amountItems < cachedInfo.AutoAddDishAmount)
            {
                // Пользователь вручную удалил блюдо, обновляем кэш
                _logger.Info($"Updating cached amount: {cachedInfo.AutoAddDishAmount} → {amountItems}");
                cachedInfo.AutoAddDishAmount = amountItems;
                return;
            }

            // Same filter as amountItems, but kept as items so they can be checked, deleted or
            // reduced.
            var autoAddedItems = items
                .Where(i => i.Product.Id == autoAddingDishRule.AddingDishId &&
                            i.Deleted == false &&
                            ((i.Size == null || autoAddingDishRule.AddingDishSizeId == null) ||
                             ((i.Size != null && autoAddingDishRule.AddingDishSizeId != null) &&
                              i.Size.Id == autoAddingDishRule.AddingDishSizeId)))
                .ToList();

            // Case 2: Trigger count increased
            if (amount > cachedInfo.AutoAddDishAmount && triggerCount > cachedInfo.AmountItem)
            {
                // For a per-dish rule, only the difference is added. With Amount 1, a recorded
                // count of 2 and a current count of 5, this adds 3.
                var amountToAdd = autoAddingDishRule.ForEveryDish == true
                    ? (triggerCount - cachedInfo.AmountItem) * autoAddingDishRule.Amount
                    : autoAddingDishRule.Amount;

                // A rule that is not per-dish adds at most one batch. If matching items already
                // exist, it returns without touching the recorded entry.
                if (autoAddingDishRule.ForEveryDish == false &&
                    autoAddedItems.Any())
                    return;

                AddAutoAddingDish(operationService, orderId, product,
                    autoAddingDishRule.AddingDishSizeId,
                    amountToAdd, autoAddingDishRule.Type);

                // The entry advances by amountToAdd whatever AddAutoAddingDish returned.
                cachedInfo.AutoAddDishAmount = Math.Max(0, amountToAdd + cachedInfo.AutoAddDishAmount);
                cachedInfo.AmountItem = triggerCount;
                _logger.Info($"Increased {product.Name} by + {amountToAdd}, New amount={cachedInfo.AutoAddDishAmount}");
            }
            // Case 3: Trigger count decreased (can be 0)
            else if (triggerCount < cachedInfo.AmountItem)
            {
                // When no trigger items remain, every matching added item is removed, whatever the
                // rule type, and the entry is reset to zero.
                if (autoAddedItems.Any() && triggerCount == 0)
                {
                    foreach (var autoAddedItem in autoAddedItems)
                    {
                        // The order is re-read before each deletion so the operation receives the
                        // current order state after earlier edits.
                        order = PluginContext.Operations.GetOrderById(orderId);

                        if (autoAddedItem.PrintTime != null)
                        {
                            // Printed items need a removal type. First throws if no active type
                            // has WriteoffType.None, and the outer catch handles that.
                            var writeoffType = PluginContext.Operations.GetActiveRemovalTypes()
                                .First(x => x.WriteoffType == WriteoffType.None);

                            operationService.DeletePrintedOrderItems(
                                reason: "Auto adding dishes changed",
                                writeoffOptions: WriteoffOptions.WithoutWriteoff(writeoffType),
                                order: order,
                                items: new List<IOrderRootItem> { autoAddedItem },
                                _credentials
                            );
                        }
                        else
                        {
                            operationService.DeleteOrderItem(order, autoAddedItem, _credentials);
                        }

                        _logger.Info(
                            $"Removed auto-added item {autoAddedItem.Product.Name} (ID={autoAddedItem.Id}, Amount={autoAddedItem.Amount}) (triggerCount=0)");
                    }

                    // When triggerCount is zero but no matching items exist, this block is skipped
                    // and execution continues to the per-dish branch below.
                    cachedInfo.AmountItem = triggerCount;
                    cachedInfo.AutoAddDishAmount = 0;
                    return;
                }

                // A decrease under a rule that is not per-dish, with some triggers still present,
                // changes neither the order nor the recorded entry.
                if (autoAddingDishRule.ForEveryDish == true)
                {
                    // With a recorded count of 4, a current count of 1 and Amount 2, this gives 6
                    // units to remove.
                    var toRemove = (cachedInfo.AmountItem - triggerCount) * autoAddingDishRule.Amount;
                    if (toRemove <= 0)
                        return;

                    // Меняем на реальное значение триггера
                    cachedInfo.AmountItem = triggerCount;

                    // Уменьшаем общее количество авто-добавленных блюд
                    cachedInfo.AutoAddDishAmount = Math.Max(0, cachedInfo.AutoAddDishAmount - toRemove);

                    // Ищем только авто-добавленные блюда для удаления
                    var itemsToRemove = autoAddedItems.OrderBy(i => i.Amount).ToList();

                    // Items are sorted by ascending amount, so partial removal below takes the
                    // smallest items first.
                    _logger.Info($"Start removing {toRemove} of {product.Name} (triggerCount={triggerCount})");

                    // First pass: an item whose amount equals the whole quantity to remove is
                    // deleted outright. That drops toRemove to zero, so at most one item is
                    // removed here and the method returns.
                    foreach (var itemToExactlyRemove in itemsToRemove.Where(i => i.Amount == toRemove))
                    {
                        order = PluginContext.Operations.GetOrderById(orderId);

                        if (itemToExactlyRemove.PrintTime != null)
                        {
                            var writeoffType = PluginContext.Operations.GetActiveRemovalTypes()
                                .First(x => x.WriteoffType == WriteoffType.None);

                            operationService.DeletePrintedOrderItems(
                                reason: "Auto adding dishes changed",
                                writeoffOptions: WriteoffOptions.WithoutWriteoff(writeoffType),
                                order: order,
                                items: new List<IOrderRootItem> { itemToExactlyRemove },
                                _credentials
                            );
                        }
                        else
                        {
                            operationService.DeleteOrderItem(order, itemToExactlyRemove, _credentials);
                        }

                        _logger.Info(
                            $"Removed item {itemToExactlyRemove.Product.Name} (ID={itemToExactlyRemove.Id}, Amount={itemToExactlyRemove.Amount})");
                        toRemove -= itemToExactlyRemove.Amount;

                        if (toRemove <= 0)
                            break;
                    }

                    // After an exact match, the second pass is skipped, so it never sees an item
                    // already deleted in the first pass.
                    if (toRemove <= 0)
                    {
                        _logger.Info(
                            $"Finished removing. Remaining auto-added {product.Name} amount={cachedInfo.AutoAddDishAmount}");
                        return;
                    }

                    // Second pass: smaller items are removed whole until the remainder fits inside
                    // one item, which is then reduced. For example, toRemove 3 with items of 1 and
                    // 5 deletes the 1 and reduces the 5 to 3.
                    foreach (var itemToRemove in itemsToRemove)
                    {
                        if (toRemove <= 0)
                            break;

                        // removeFromThis equals the item's amount whenever toRemove covers the
                        // whole item, which selects deletion rather than reduction.
                        var removeFromThis = Math.Min(itemToRemove.Amount, toRemove);
                        if (removeFromThis == itemToRemove.Amount)
                        {
                            order = PluginContext.Operations.GetOrderById(orderId);

                            if (itemToRemove.PrintTime != null)
                            {
                                var writeoffType = PluginContext.Operations.GetActiveRemovalTypes()
                                    .First(x => x.WriteoffType == WriteoffType.None);

                                operationService.DeletePrintedOrderItems(
                                    reason: "Auto adding dishes changed",
                                    writeoffOptions: WriteoffOptions.WithoutWriteoff(writeoffType),
                                    order: order,
                                    items: new List<IOrderRootItem> { itemToRemove },
                                    _credentials
                                );
                            }
                            else
                            {
                                operationService.DeleteOrderItem(order, itemToRemove, _credentials);
                            }

                            _logger.Info(
                                $"Removed item {itemToRemove.Product.Name} (ID={itemToRemove.Id}, Amount={itemToRemove.Amount})");
                        }
                        else
                        {
                            order = PluginContext.Operations.GetOrderById(orderId);

                            // A printed item is not reduced in place. It is deleted whole, and a
                            // new item with the remaining amount is added.
                            if (itemToRemove.PrintTime != null)
                            {
                                var writeoffType = PluginContext.Operations.GetActiveRemovalTypes()
                                    .First(x => x.WriteoffType == WriteoffType.None);

                                operationService.DeletePrintedOrderItems(
                                    reason: "Auto adding dishes changed",
                                    writeoffOptions: WriteoffOptions.WithoutWriteoff(writeoffType),
                                    order: order,
                                    items: new List<IOrderRootItem> { itemToRemove },
                                    _credentials
                                );

                                // The replacement goes through AddAutoAddingDish, so it lands on
                                // the first guest with no course, like other added items.
                                AddAutoAddingDish(operationService, orderId, product,
                                    autoAddingDishRule.AddingDishSizeId,
                                    itemToRemove.Amount - removeFromThis,
                                    autoAddingDishRule.Type);
                            }
                            else
                            {
                                // An unprinted item keeps its id and only has its amount changed.
                                operationService.ChangeOrderCookingItemAmount(
                                    itemToRemove.Amount - removeFromThis,
                                    itemToRemove,
                                    order,
                                    _credentials
                                );
                            }

                            _logger.Info(
                                $"Reduced {itemToRemove.Product.Name} (ID={itemToRemove.Id}) from {itemToRemove.Amount} → {itemToRemove.Amount - removeFromThis}");
                        }

                        toRemove -= removeFromThis;
                    }

                    // The recorded amount was already lowered by the full toRemove before removal
                    // started. The warning reports what could not be taken out of the order.
                    if (toRemove > 0)
                    {
                        _logger.Warn(
                            $"Not enough auto-added items to remove {toRemove} of {product.Name}");
                    }

                    _logger.Info(
                        $"Finished removing. Remaining auto-added amount={cachedInfo.AutoAddDishAmount}");
                }
            }
        }
        catch (Exception ex)
        {
            // The user sees a generic message, and the exception detail goes to the plugin log.
            PluginContext.Operations.AddErrorMessage(
                "Ошибка при добавлении автообновляемого блюда. Подробности смотри в логе плагина",
                nameof(AutoAddingDishPlugin));
            _logger.Error($"Error in HandleAutoAddingByTrigger for rule {autoAddingDishRule.DishId}: {ex}");
        }
    }

    // Cache за всю историю чека для авто-добавленных блюд
    // Ключ - блюдо-триггер, в значении список авто-добавленных блюд
    private Dictionary<Guid, List<AutoAddedDishInfo>> _autoAddedDishesCache = new();

    /// <summary>
    /// Replaces the shared dictionary with the copy stored on this order. When the order has
    /// nothing stored, the dictionary is cleared, so entries from a previously handled order never
    /// carry over.
    /// </summary>
    private void LoadAutoAddedCache(IOrder order)
    {
        var jsonCache =
            PluginContext.Operations.TryGetOrderExternalDataByKey(order, nameof(AutoAddingDishPlugin));
        if (!string.IsNullOrEmpty(jsonCache))
        {
            // The stored value is assumed to deserialize to a non-null dictionary, as the non-null
            // assertion states.
            _autoAddedDishesCache =
                JsonConvert.DeserializeObject<Dictionary<Guid, List<AutoAddedDishInfo>>>(jsonCache)!;
        }
        else
        {
            _autoAddedDishesCache?.Clear();
        }
    }

    /// <summary>
    /// Runs all rule kinds for one order. Steps run in this order: load the stored entries, apply
    /// dish rules, apply scale rules, add fixed dishes, then save. The items parameter is not read;
    /// triggers come from the order fetched here.
    /// </summary>
    public void HandleAutomaticDishes(
        List<IOrderProductItem> items,
        Guid orderId,
        IOperationService operationService)
    {
        var allProducts = PluginContext.Operations.GetActiveProducts();
        var order = PluginContext.Operations.GetOrderById(orderId);
        // Must run before the rule handlers, which read and update the loaded entries.
        LoadAutoAddedCache(order);
        // True when the order has no type, or when its service type is Banquet or Delivery. Any
        // other type gives false. Only rules whose Inside flag equals this value are applied.
        var isInsideOrderType =
            !(order.OrderType != null && !order.OrderType.OrderServiceType.Equals(OrderServiceTypes.Banquet)) ||
            order.OrderType.OrderServiceType.Equals(OrderServiceTypes.Delivery);

        // This snapshot is taken before any rule adds items. The fixed-dish check below therefore
        // does not see items added by dish or scale rules in this same call.
        var orderItems = order.Items.OfType<IOrderProductItem>().ToList();

        var autoAddingRules = OrdersHandler.AutoAddingDishes;

        // Обработка для блюд по номенклатуре
        HandleForDishRules(orderId, operationService, orderItems, autoAddingRules, isInsideOrderType);

        // Обработка для блюд по группе, весовой номенклатуре
        HandleForScaleRules(orderId, operationService, orderItems, autoAddingRules, isInsideOrderType);

        // Обработка для фиксированных блюд
        foreach (var autoDish in OrdersHandler.AutoAddingDishes
                     .Where(i => i.Type == AutoAddingDishTypes.ForOrder && i.Inside == isInsideOrderType))
        {
            // A fixed dish is added only when no item of that product exists, counting deleted
            // items too. Fixed dishes are not recorded in the stored entries.
            if (!orderItems.Any(i => i.Product.Id == autoDish.AddingDishId))
            {
                var product = allProducts.FirstOrDefault(x => x.Id == autoDish.AddingDishId);
                if (product != null)
                {
                    AddAutoAddingDish(operationService, orderId, product,
                        autoDish.AddingDishSizeId,
                        autoDish.Amount, autoDish.Type);
                }
            }
        }

        // The order is re-read so the external data is written against the state after all edits.
        order = PluginContext.Operations.GetOrderById(orderId);
        operationService.AddOrderExternalData(
            nameof(AutoAddingDishPlugin),
            JsonConvert.SerializeObject(_autoAddedDishesCache),
            visibleForUser: false,
            order,
            _credentials
        );
    }

    /// <summary>
    /// Applies ForScale rules to every product group in the order. A rule with no size matches
    /// items sized within its scale, and a rule with a size matches that exact size. The rule's
    /// DishId is not checked here, so any product can trigger.
    /// </summary>
    private void HandleForScaleRules(
        Guid orderId,
        IOperationService operationService,
        List<IOrderProductItem> orderItems,
        List<AutoAddingDishItem> autoAddingRules,
        bool isInsideOrderType)
    {
        var scaleRules = autoAddingRules
            .Where(r => r.Type == AutoAddingDishTypes.ForScale && r.Inside == isInsideOrderType)
            .ToList();

        // Each product is handled as its own group, so the trigger handler records entries under
        // each matching product's id separately.
        foreach (var group in orderItems.GroupBy(i => i.Product.Id))
        {
            foreach (var autoDish in scaleRules)
            {
                List<IOrderProductItem> matchingItems;

                // The scale lookup runs once per group and rule. First throws if the rule's
                // ScaleId matches no scale, and that exception is not caught in this method.
                if (autoDish.DishSizeId == null)
                {
                    // Весовое правило, находим все подходящие размеры
                    var scale = PluginContext.Operations.GetProductScales()
                        .First(s => s.Id == autoDish.ScaleId);
                    // Items without a size never match a scale-wide rule.
                    var scaleSizes = PluginContext.Operations.GetProductScaleSizes(scale);

                    matchingItems = group
                        .Where(i => i.Size != null && scaleSizes.Any(s => i.Size.Id == s.Id))
                        .ToList();
                }
                else
                {
                    // Конкретный размер
                    matchingItems = group
                        .Where(i => i.Size?.Id == autoDish.DishSizeId!.Value)
                        .ToList();
                }

                // The handler is called only with non-empty lists, which its first-item id lookup
                // relies on.
                if (matchingItems.Any())
                {
                    HandleAutoAddingByTrigger(orderId, operationService, autoDish, matchingItems);
                }
            }
        }
    }

    /// <summary>
    /// Applies ForDish rules. Items are kept only when some rule names their product and a
    /// compatible size. They are grouped by product, and each applicable rule is then run on its
    /// size-matching items.
    /// </summary>
    private void HandleForDishRules(
        Guid orderId,
        IOperationService operationService,
        List<IOrderProductItem> orderItems,
        List<AutoAddingDishItem> autoAddingRules,
        bool isInsideOrderType)
    {
        // A rule matching the current order type is applied; the others are dropped before
        // matching.
        var dishRules = autoAddingRules
            .Where(r =>
                r.Type == AutoAddingDishTypes.ForDish &&
                r.Inside == isInsideOrderType)
            .ToList();

        // 1. Сначала обрабатываем только прямые совпадения
        foreach (var group in orderItems
                     .Where(i => dishRules.Any(a =>
                         a.DishId == i.Product.Id &&
                         MatchSize(a.DishSizeId, i.Size?.Id))) // только те группы, где есть совпадения
                     .GroupBy(i => i.Product.Id))
        {
            // Each group's key is a product id named by at least one dish rule, because of the
            // filter above.
            var productId = group.Key;

            // Фильтруем правила: хотя бы одно должно совпадать по DishId
            var autoDishRules = dishRules
                .Where(r => r.DishId == productId && group.Any(i => r.DishId == i.Product.Id &&
                                                                   (r.DishSizeId == null ||
                                                                    MatchSize(r.DishSizeId, i.Size?.Id))
                                )
                )
                .ToList();

            // A product with several rules, such as one per size, runs the handler once per rule.
            // Each run keeps its own entry under the same trigger key.
            foreach (var autoDish in autoDishRules)
            {
                // A rule without a size takes every item of the product. A rule with a size also
                // takes items that have no size.
                var matchingItems = group
                    .Where(i => MatchSize(autoDish.DishSizeId, i.Size?.Id))
                    .ToList();

                if (matchingItems.Any())
                {
                    HandleAutoAddingByTrigger(orderId, operationService, autoDish, matchingItems);
                }
            }
        }
    }

    /// <summary>
    /// A missing size on either side matches anything. For example, a null rule size matches every
    /// item, and an item without a size matches every rule size.
    /// </summary>
    private bool MatchSize(Guid? ruleSizeId, Guid? itemSizeId)
    {
        if (ruleSizeId == null || itemSizeId == null)
            return true;
        return ruleSizeId == itemSizeId;
    }

    /// <summary>
    /// Adds a product to the order in one edit session and returns the new item's id. Guid.Empty
    /// means nothing was added: a required size was not found, or the product uses a template.
    /// </summary>
    public Guid AddAutoAddingDish(
        IOperationService operationService,
        Guid orderId,
        IProduct product,
        Guid? sizeId,
        decimal amount,
        AutoAddingDishTypes autoAddingDishType)
    {
        var order = PluginContext.Operations.GetOrderById(orderId);
        IEditSession session = operationService.CreateEditSession();
        var itemId = Guid.Empty;
        IProductSize size = null;
        // A size is chosen only for a scale with more than one size. With one size or none, the
        // item is added without a size.
        if (product.Scale != null)
        {
            var scaleSizes = PluginContext.Operations.GetProductScaleSizes(product.Scale);
            // When sizeId is null or not in the scale, First throws. The exception is caught, and
            // the method returns Guid.Empty without adding.
            if (scaleSizes.Count > 1)
            {
                try
                {
                    size = scaleSizes.First(x => x.Id == sizeId);
                }
                catch (Exception)
                {
                    return Guid.Empty;
                }
            }
        }

        // Template products are not added. The user gets an error message instead.
        if (product.Template == null)
        {
            order = PluginContext.Operations.GetOrderById(orderId);
            // The item goes to the order's first guest with no course set. First throws when the
            // order has no guests.
            var addedItemStub = session.AddOrderProductItem(amount, product, order, order.Guests.First(),
                size, productItemCourse: OrderItemCourse.Undefined);
            // The item's id is known only after SubmitChanges, which resolves the stub to the
            // created item.
            itemId = operationService.SubmitChanges(session, _credentials).Get(addedItemStub).Id;
            _logger.Info(
                $"Added auto adding dish [{autoAddingDishType}]: {product.Name}('{product.Id}') of count {amount} to order number: {order.Number} id: {order.Id}");
        }
        else
        {
            // This path returns Guid.Empty, so the trigger handler records no entry for the first
            // addition.
            PluginContext.Operations.AddErrorMessage(
                $"Неподдерживаемый тип блюда для автодобавления [{autoAddingDishType}]: {product.Name}('{product.Id}') в количестве {amount} - шаблон не поддерживается!",
                nameof(AutoAddingDishPlugin));
            _logger.Warn(
                $"Unsupported AddingDishType of auto adding dish [{autoAddingDishType}]: {product.Name}('{product.Id}') of count {amount} - template is not supported!");
        }

        return itemId;
    }
}
