/*
 * Holds one process-wide service provider for the plugin. Initialize builds it with singleton
 * registrations, ResolveService hands out instances, and Dispose releases it and sets it back to
 * null. Initialize must run before any ResolveService call, and resolution throws again after
 * Dispose until Initialize runs once more.
 */
using Get.Plugin.Front.AutoAddingDish.Interfaces;
using Get.Plugin.Front.AutoAddingDish.Services;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Net.Http;
using Resto.Front.Api;

namespace Get.Plugin.Front.AutoAddingDish.Core
{
    public static class DependencyInjectionContainer
    {
        private static IServiceProvider _serviceProvider;

        public static void Initialize()
        {
            var services = new ServiceCollection();
            services.AddSingleton<IPluginLogger>(_ => new LogWrapper(PluginContext.Log));
            // A single HttpClient with a 30-second timeout is registered, so every consumer shares
            // the same instance.
            services.AddSingleton(_ => new HttpClient { Timeout = TimeSpan.FromSeconds(30) });

            services.AddSingleton<GeneralSettingsLoader>();
            services.AddSingleton<IAutoAddingDishService, AutoAddingDishService>();
            services.AddSingleton<IUpdateAutoAddingPackagingTimer, UpdateAutoAddingPackagingTimer>();

            _serviceProvider = services.BuildServiceProvider();
        }

        public static T ResolveService<T>()
        {
            if (_serviceProvider == null)
            {
                throw new InvalidOperationException("DI container has not been initialized. Call DependencyInjectionContainer.Initialize before using it.");
            }

            // GetService returns null for a type that was never registered instead of throwing, so
            // callers get null for unknown services.
            return _serviceProvider.GetService<T>();
        }

        public static void Dispose()
        {
            (_serviceProvider as IDisposable)?.Dispose();
            _serviceProvider = null;
        }
    }
}
