/*
 * Periodically reloads general settings on a thread-pool timer whose period comes from
 * AutoUpdateSettingsTimeoutMinutes. Start schedules the callback with a zero due time, so the
 * first reload runs at once. Each tick resolves the settings loader from the container, so the
 * container must still be initialized when ticks run. Dispose stops the timer.
 */
using Get.Plugin.Front.AutoAddingDish.Core;
using Get.Plugin.Front.AutoAddingDish.Interfaces;
using Resto.Front.Api;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Get.Plugin.Front.AutoAddingDish.Services
{
    public class UpdateAutoAddingPackagingTimer : IUpdateAutoAddingPackagingTimer
    {
        private readonly IPluginLogger _logger;
        private Timer _timer;

        public UpdateAutoAddingPackagingTimer(IPluginLogger logger)
        {
            _logger = logger;
        }

        public void Start()
        {
            // A zero or negative interval disables the schedule. The user is warned and no timer
            // is created, so Dispose has nothing to stop.
            if (Properties.Settings.Default.AutoUpdateSettingsTimeoutMinutes <= 0)
            {
                _logger.Info("Menu sync service not started because MenuExportTimeoutMinutes <= 0");
                PluginContext.Operations.AddWarningMessage("Таймер синхронизации автодобавления блюд не запущен, поскольку в конфигурации параметр MenuExportTimeout Minutes <= 0", "AutoAddingDishPlugin");
                return;
            }

            _logger.Info($"Starting timer for auto update auto adding dishes, with timeout: {Properties.Settings.Default.AutoUpdateSettingsTimeoutMinutes} minutes");
            _timer = new Timer(TimerCallback, null, TimeSpan.Zero, TimeSpan.FromMinutes(Properties.Settings.Default.AutoUpdateSettingsTimeoutMinutes));
        }

        /// <summary>
        /// Timer callbacks must return void, hence async void. The try/catch keeps exceptions from
        /// escaping, because an unhandled one in an async void method is raised on the thread pool.
        /// </summary>
        private async void TimerCallback(object state)
        {
            try
            {
                await DoWorkAsync();
            }
            catch (Exception ex)
            {
                _logger.Error("Got error while trying to update auto adding dishes by timer", ex);
            }
        }

        public async Task DoWorkAsync()
        {
            try
            {
                _logger.Info("Trying to update auto adding dishes..");
                await DependencyInjectionContainer.ResolveService<GeneralSettingsLoader>().LoadSettingsAsync();
            }
            catch (Exception ex)
            {
                _logger.Error("Got error while trying to update auto adding dishes by timer", ex);
                PluginContext.Operations.AddErrorMessage("Ошибка при обновлении автодобавляемых блюд, подробности в лог файле плагина.", "AutoAddingDishPlugin");
            }
        }

        public void Dispose()
        {
            _timer?.Dispose();
        }
    }
}
