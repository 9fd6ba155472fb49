/*
 * Checks the plugin's order rules against the in-memory FrontHost. Each test starts a host with
 * the order types to include, initializes the dependency container and creates an OrdersHandler,
 * then sets the static rule list. It drives orders through adding, printing, deleting, the bill
 * and the way to payment, and checks the amounts of the dishes the rules add. The checks right
 * after Bill or GoToPayment expect the handler's changes to be in place already. xUnit creates a
 * new instance for each test and calls Dispose after it, which disposes the handler before the
 * container.
 */
using Get.AutoAddingDishData.DTOs;
using Get.AutoAddingDishData.Enums;
using Get.Plugin.Front.AutoAddingDish.Core;
using Get.Plugin.Front.AutoAddingDish.Services;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace AutoAddingDish.Tests
{
    /// <summary>
    /// The rules at the bill and on the way to payment, through OrdersHandler as the plugin joins it.
    /// </summary>
    public class OrdersHandlerTests : IDisposable
    {
        private FrontHost _host;
        private OrdersHandler _handler;

        /// <summary>
        /// Every test calls this first, since the host, the container and the handler are made anew
        /// for each test.
        /// </summary>
        private void Start(params string[] includedOrderTypes)
        {
            _host = TestHost.Start(includedOrderTypes: includedOrderTypes);
            DependencyInjectionContainer.Initialize();
            _handler = new OrdersHandler();
        }

        public void Dispose()
        {
            // The null check covers a test that failed before its handler was created; test five
            // also calls Dispose itself, in the middle.
            _handler?.Dispose();
            DependencyInjectionContainer.Dispose();
        }

        /// <summary>
        /// Builds a rule that adds one of the named dish per Burger, or once for all Burgers when
        /// forEveryDish is false.
        /// </summary>
        private AutoAddingDishItem ForBurger(string addingDish, bool? forEveryDish = true, bool inside = false)
            => new() { Type = AutoAddingDishTypes.ForDish, DishId = _host.Product("Burger").Id, AddingDishId = _host.Product(addingDish).Id, Amount = 1, ForEveryDish = forEveryDish, Inside = inside };

        [Fact]
        public void DishRuleAddsGrowsShrinksAndGoesWithItsTriggers()
        {
            Start();
            // Burgers of 1 and 2 give Sauce 1 × 3 = 3, while Sugar, added once for all Burgers,
            // stays at 1.
            OrdersHandler.AutoAddingDishes = new List<AutoAddingDishItem> { ForBurger("Sauce"), ForBurger("Sugar", forEveryDish: false) };
            var order = _host.OpenOrder("Hall");
            var one = _host.AddItem(order, _host.Product("Burger"), null, 1);
            var two = _host.AddItem(order, _host.Product("Burger"), null, 2);
            _host.Bill(order);
            Assert.Equal(3, order.Amount("Sauce"));
            Assert.Equal(1, order.Amount("Sugar"));

            _host.DeleteOrderItem(order, one, _host.GetDefaultCredentials());
            _host.Bill(order);
            // Deleting the Burger of 1 leaves 2, and Single shows that the one Sauce item is
            // changed in place rather than joined by another.
            Assert.Equal(2, order.Items.OfType<IOrderProductItem>().Single(i => i.Product.Name == "Sauce").Amount);

            var three = _host.AddItem(order, _host.Product("Burger"), null, 2);
            _host.Bill(order);
            // A new Burger of 2 raises Sauce to 2 + 2 = 4, while Sugar stays at 1.
            Assert.Equal(4, order.Amount("Sauce"));
            Assert.Equal(1, order.Amount("Sugar"));

            _host.DeleteOrderItem(order, two, _host.GetDefaultCredentials());
            _host.DeleteOrderItem(order, three, _host.GetDefaultCredentials());
            _host.Bill(order);
            Assert.Equal(0, order.Amount("Sauce"));
            // With no Burger left, both added dishes go to 0.
            Assert.Equal(0, order.Amount("Sugar"));
        }

        [Fact]
        public void PrintedDishIsDeletedWithoutWriteoffAndItsRestAddedAgain()
        {
            Start();
            OrdersHandler.AutoAddingDishes = new List<AutoAddingDishItem> { ForBurger("Sauce") };
            var order = _host.OpenOrder("Hall");
            var one = _host.AddItem(order, _host.Product("Burger"), null, 1);
            _host.AddItem(order, _host.Product("Burger"), null, 2);
            _host.Bill(order);
            _host.PrintItems(order);

            _host.DeletePrintedOrderItems("Guest left", WriteoffOptions.WithoutWriteoff(_host.RemovalTypes[0]), order, new[] { one }, _host.GetDefaultCredentials());
            // After printing, the Sauce of 3 can't be shrunk in place, since the host changes only
            // unprinted amounts, so it is deleted and an unprinted Sauce of 2 is added for the
            // Burger that remains.
            _host.Bill(order);

            var sauces = order.Items.OfType<IOrderProductItem>().Where(i => i.Product.Name == "Sauce").ToList();
            Assert.True(sauces[0].Deleted);
            Assert.Equal(2, sauces.Single(i => !i.Deleted && i.PrintTime == null).Amount);
        }

        [Fact]
        public void ScaleRuleCountsEverySizeOfItsScaleOrOneSize()
        {
            Start();
            var scaleId = _host.Scales[0].Id;
            OrdersHandler.AutoAddingDishes = new List<AutoAddingDishItem>
            {
                new() { Type = AutoAddingDishTypes.ForScale, ScaleId = scaleId, AddingDishId = _host.Product("Box").Id, Amount = 1, ForEveryDish = true },
                new() { Type = AutoAddingDishTypes.ForScale, ScaleId = scaleId, DishSizeId = _host.Size("L").Id, AddingDishId = _host.Product("Sauce").Id, Amount = 1, ForEveryDish = true },
            };
            var order = _host.OpenOrder("Hall");
            _host.AddItem(order, _host.Product("Pizza"), _host.Size("S"), 1);
            _host.AddItem(order, _host.Product("Pizza"), _host.Size("L"), 2);
            _host.Bill(order);

            // Box counts pizzas of every size of the scale (1 S + 2 L = 3), while Sauce counts
            // only size L (2).
            Assert.Equal(3, order.Amount("Box"));
            Assert.Equal(2, order.Amount("Sauce"));
        }

        [Fact]
        public void FixedDishIsAddedOnceToAnOrderWithoutIt()
        {
            Start();
            OrdersHandler.AutoAddingDishes = new List<AutoAddingDishItem>
            {
                new() { Type = AutoAddingDishTypes.ForOrder, AddingDishId = _host.Product("Cutlery").Id, Amount = 1 },
            };
            var order = _host.OpenOrder("Hall");
            _host.AddItem(order, _host.Product("Burger"), null, 1);
            _host.Bill(order);
            _host.Bill(order);

            // A second bill adds no second Cutlery.
            Assert.Equal(1, order.Amount("Cutlery"));
        }

        [Fact]
        public void OnlyIncludedOrderTypesAreHandledAndDeliveryOnTheWayToPayment()
        {
            // "HALL" still takes in the Hall order, so included type names are matched regardless
            // of case.
            Start("HALL", "Delivery");
            var cutlery = _host.Product("Cutlery").Id;
            // The two rules differ only in Inside, and no order below gets more than one Cutlery,
            // so only one of them applies to each order.
            OrdersHandler.AutoAddingDishes = new List<AutoAddingDishItem>
            {
                new() { Type = AutoAddingDishTypes.ForOrder, AddingDishId = cutlery, Amount = 1, Inside = false },
                new() { Type = AutoAddingDishTypes.ForOrder, AddingDishId = cutlery, Amount = 1, Inside = true },
            };
            var hall = _host.OpenOrder("Hall");
            var banquet = _host.OpenOrder("Banquet");
            var noType = _host.OpenOrder(null);
            var delivery = _host.OpenOrder("Delivery");
            var paidHall = _host.OpenOrder("Hall");
            foreach (var order in new[] { hall, banquet, noType, delivery })
                _host.Bill(order);
            // The delivery order gets nothing at the bill; its Cutlery comes on the way to
            // payment, where the hall order gets none.
            Assert.Equal(0, delivery.Amount("Cutlery"));
            _host.GoToPayment(delivery);
            _host.GoToPayment(paidHall);
            // Banquet is not included, and with types included the order without a type is left
            // alone too.
            Assert.Equal(new decimal[] { 1, 0, 0, 1, 0 }, new[] { hall, banquet, noType, delivery, paidHall }.Select(o => o.Amount("Cutlery")));
            Assert.DoesNotContain("Не найдены типы заказов", _host.Said());

            // The static rule list is saved and set again after the restart, so the second half
            // runs with the same rules.
            var rules = OrdersHandler.AutoAddingDishes;
            Dispose();
            // An empty type name matches none of the host's types: the plugin reports this at
            // start and then, as the checks below show, handles the order without a type but not
            // the hall order, unlike tests that pass no names.
            Start("");
            OrdersHandler.AutoAddingDishes = rules;
            Assert.Contains("Не найдены типы заказов", _host.Said());
            noType = _host.OpenOrder(null);
            hall = _host.OpenOrder("Hall");
            _host.Bill(noType);
            _host.Bill(hall);
            Assert.Equal(new decimal[] { 1, 0 }, new[] { noType, hall }.Select(o => o.Amount("Cutlery")));
        }

        [Fact]
        public void RuleIsSkippedForTheOtherServiceTypeAndRefusesTemplatesAndForeignSizes()
        {
            Start();
            var pizzaOfNoSize = ForBurger("Pizza");
            pizzaOfNoSize.AddingDishSizeId = Guid.NewGuid();
            OrdersHandler.AutoAddingDishes = new List<AutoAddingDishItem> { ForBurger("Sauce", inside: true), ForBurger("Combo"), pizzaOfNoSize };
            var hall = _host.OpenOrder("Hall");
            _host.AddItem(hall, _host.Product("Burger"), null, 1);
            _host.Bill(hall);

            // The hall order keeps only its Burger: the Inside Sauce rule is skipped for it, and
            // neither Combo nor the Pizza with a new, unknown size id is added.
            Assert.Single(hall.Items);
            Assert.Contains("шаблон не поддерживается", _host.Said());

            var noType = _host.OpenOrder(null);
            _host.AddItem(noType, _host.Product("Burger"), null, 1);
            _host.Bill(noType);
            // The order without a type does take the Inside Sauce.
            Assert.Equal(1, noType.Amount("Sauce"));
        }
    }
}
