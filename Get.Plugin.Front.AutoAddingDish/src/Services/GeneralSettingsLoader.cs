/*
 * Fetches the auto-adding dish list from a remote HTTP API and stores it in the static
 * OrdersHandler.AutoAddingDishes. LoadSettingsAsync first reads a JSON Registration from the
 * plugin's own settings, found through AutoAddingDishPlugin.AssemblyId. It then builds a query URL
 * from the registration's company id and a fixed data type, and issues a GET. The response is
 * parsed in two stages: first a SettingsResponse envelope, then the JSON text held in its RawData.
 * It returns true only on a success status. Otherwise it logs, shows an error, leaves any earlier
 * list in place, and returns false.
 */
using Get.AutoAddingDishData.DTOs;
using Newtonsoft.Json;
using Resto.Front.Api;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

using Resto.Front.Api.Data.Settings;

namespace Get.Plugin.Front.AutoAddingDish.Services
{
    public class GeneralSettingsLoader
    {
        private const string RegistrationKey = "RegistrationAutoAddingDish";

        private const string GeneralSettingsDataType = "GeneralSettingsData";

        /// <summary>
        /// This is read from application settings each time it is accessed.
        /// </summary>
        private static string ApiUrl => Properties.Settings.Default.ApiUrl;

        private readonly HttpClient _httpClient;

        /// <summary>
        /// The HttpClient comes from the caller and is never disposed here.
        /// </summary>
        public GeneralSettingsLoader(HttpClient httpClient)
        {
            _httpClient = httpClient ?? throw new ArgumentNullException(nameof(httpClient));
        }

        public async Task<bool> LoadSettingsAsync()
        {
            // This call sits outside the try below. Missing or bad registration data still
            // produces a default Registration, so the request is still made.
            var registrationSettings = LoadRegistrationSettings();

            // Формируем полный URL для запроса settings
            string url = $"{ApiUrl}?org={registrationSettings.CompanyId}&data_type={GeneralSettingsDataType}";

            try
            {
                // Выполняем запрос для получения общих настроек
                PluginContext.Log.Info($"Requesting general settings: {url}");
                // Connection failures surface as HttpRequestException and are handled by the first
                // catch.
                var response = await _httpClient.GetAsync(url);

                if (response.IsSuccessStatusCode)
                {
                    // Десериализация всего ответа
                    string responseContent = await response.Content.ReadAsStringAsync();
                    // RawData is itself a JSON string. When the envelope or its RawData is null,
                    // "[]" is used instead, which yields an empty list.
                    var fullResponseObject = JsonConvert.DeserializeObject<SettingsResponse>(responseContent);
                    // Десериализуем raw_data и присваиваем результат свойству AutoAddingDishes
                    string rawData = fullResponseObject?.RawData ?? "[]";
                    // The whole list is replaced at once rather than merged. A deserialized null
                    // also becomes an empty list.
                    OrdersHandler.AutoAddingDishes = JsonConvert.DeserializeObject<List<AutoAddingDishItem>>(rawData) ?? new List<AutoAddingDishItem>();

                    PluginContext.Log.Info($"General settings obtained: {JsonConvert.SerializeObject(OrdersHandler.AutoAddingDishes)}");
                    return true;
                }

                PluginContext.Log.Warn($"Failed to get GeneralSettings. StatusCode: {response.StatusCode}, Reason: {response.ReasonPhrase}");
                PluginContext.Operations.AddErrorMessage("Ошибка при обновлении автодобавляемых блюд, подробности в лог файле плагина.", "AutoAddingDishPlugin");
                // On failure, the previous list is kept so that earlier data survives. Only a null
                // list is replaced, so readers never see null.
                if (OrdersHandler.AutoAddingDishes == null) OrdersHandler.AutoAddingDishes = new List<AutoAddingDishItem>();
                return false;
            }
            catch (HttpRequestException ex)
            {
                PluginContext.Log.Error("No connection to the server.", ex);
                PluginContext.Operations.AddErrorMessage("Отсутствует связь с сервером.", "AutoAddingDishPlugin");
                if (OrdersHandler.AutoAddingDishes == null) OrdersHandler.AutoAddingDishes = new List<AutoAddingDishItem>();
                return false;
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error("Unexpected error while loading settings.", ex);
                PluginContext.Operations.AddErrorMessage("Ошибка при обновлении автодобавляемых блюд, подробности в лог файле плагина.", "AutoAddingDishPlugin");
                if (OrdersHandler.AutoAddingDishes == null) OrdersHandler.AutoAddingDishes = new List<AutoAddingDishItem>();
                return false;
            }
        }

        /// <summary>
        /// Every path returns a non-null Registration. A missing settings object, a missing or
        /// blank entry, a non-TextBox entry (the "as" cast yields null), or bad JSON each fall back
        /// to new Registration().
        /// </summary>
        private Registration LoadRegistrationSettings()
        {
            PluginContext.Log.Info($"AssemblyId: {AutoAddingDishPlugin.AssemblyId}");
            var pluginSettings = PluginContext.Integration.GetPluginSettings(AutoAddingDishPlugin.AssemblyId);
            if (pluginSettings == null)
            {
                PluginContext.Log.Warn("No Plugin Settings found. Returning default Registration.");
                return new Registration();
            }

            var registrationSetting = pluginSettings.GetSettings().FirstOrDefault(s => s.Key == RegistrationKey) as TextBox;
            if (registrationSetting == null || string.IsNullOrWhiteSpace(registrationSetting.Value))
            {
                PluginContext.Log.Warn("No Registration found in Plugin Settings. Returning default Registration.");
                return new Registration();
            }

            try
            {
                // A stored value of literal "null" deserializes to null, so the ?? fallback
                // applies.
                return JsonConvert.DeserializeObject<Registration>(registrationSetting.Value)
                       ?? new Registration();
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error("Failed to deserialize Registration settings.", ex);
                return new Registration();
            }
        }
    }
}
