/*
 * Declares a service that adds automatic dishes to an order through the operation service it is
 * given, and returns a Guid for each dish it adds. It also declares a disposable timer contract
 * whose Start schedules the asynchronous refresh in DoWorkAsync.
 */
using Get.AutoAddingDishData.Enums;
using Resto.Front.Api;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Orders;
using System;
using System.Collections.Generic;

namespace Get.Plugin.Front.AutoAddingDish.Interfaces
{
    public interface IAutoAddingDishService
    {
        void HandleAutomaticDishes(List<IOrderProductItem> items, Guid orderId, IOperationService operationService);

        Guid AddAutoAddingDish(IOperationService operationService, Guid orderId, IProduct product, Guid? sizeId, decimal amount, AutoAddingDishTypes autoAddingDishType);
    }

    public interface IUpdateAutoAddingPackagingTimer: IDisposable
    {
        void Start();
        System.Threading.Tasks.Task DoWorkAsync();
    }
}
