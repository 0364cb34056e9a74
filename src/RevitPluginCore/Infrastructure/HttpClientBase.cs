/*
 * Base for HTTP clients of the catalog server at the configured address. Derived classes call the
 * Get or Post helpers, and all of them go through SendAsync. Responses with a success status or
 * 401 are returned for the caller to inspect. Any other status, or a thrown exception, is logged,
 * can be shown on the error page through the navigation service, and ends as a null result, so
 * callers must check for null.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using RevitPluginCore.Infrastructure.Extensions;
using RevitPluginCore.Models.Common;
using RevitPluginCore.Services.WPF.Interfaces;
using RevitPluginCore.ViewModels;

namespace RevitPluginCore.Infrastructure
{
    /// <summary>
    /// Запросы к серверу каталога. Неудачный запрос записывается в журнал, открывает страницу
    /// ошибки и даёт null; ответ Unauthorized возвращается вызывающему.
    /// </summary>
    internal abstract class HttpClientBase
    {
        protected readonly HttpClient _client;
        protected readonly JsonSerializerSettings _settings;
        protected readonly ILogService _logger;
        protected readonly IAddonConfig _config;
        private readonly INavigationService _navigationService;

        protected HttpClientBase(INavigationService navigationService, ILogService logger, IAddonConfig config)
        {
            _navigationService = navigationService;
            _logger = logger;
            _config = config;
            _settings = new JsonSerializerSettings();
            // One client per instance, with the configured server as base address, so the relative
            // URLs passed in resolve against it. An empty or malformed ServerAddress makes the
            // constructor throw.
            _client = new HttpClient { BaseAddress = new Uri(config.ServerAddress) };
        }

        protected Task<HttpResponseMessage> GetAsync(string url)
            => SendAsync(() => _client.GetAsync(url), url, navigateOnError: true);

        /// <summary>
        /// Как GetAsync, но без перехода на страницу ошибки (например, для изображений)
        /// </summary>
        protected Task<HttpResponseMessage> GetWithoutNavigationOnErrorAsync(string url)
            => SendAsync(() => _client.GetAsync(url), url, navigateOnError: false);

        protected Task<HttpResponseMessage> PostAsync(string url, object body)
        {
            // The body is serialized before the request lambda is built, so a serialization
            // failure throws straight to the caller instead of being caught and logged in
            // SendAsync.
            var json = JsonConvert.SerializeObject(body, _settings);
            return SendAsync(() => _client.PostAsync(url, new StringContent(json, Encoding.UTF8, "application/json")),
                url, navigateOnError: true);
        }

        private async Task<HttpResponseMessage> SendAsync(Func<Task<HttpResponseMessage>> send, string url, bool navigateOnError)
        {
            ErrorModel error;
            try
            {
                var response = await send();
                // For example, 200 and 401 return the response unlogged, while 404 or 500 fall
                // through to the logged error path.
                if (response.IsSuccessStatusCode || response.StatusCode == HttpStatusCode.Unauthorized)
                    return response;

                error = new ErrorModel
                {
                    StatusCode = ((int)response.StatusCode).ToString(),
                    Message = $"Сервер ответил ошибкой: {response.ReasonPhrase}",
                    RequestUri = url
                };
                _logger.LogError(null, $"Request {url} failed: {(int)response.StatusCode} {response.ReasonPhrase}");
            }
            catch (Exception ex)
            {
                error = new ErrorModel
                {
                    StatusCode = string.Empty,
                    Message = $"Не удалось связаться с сервером: {ex.Message}",
                    RequestUri = url
                };
                _logger.LogError(ex, $"Request {url} failed");
            }

            // With navigation disabled the failure is still logged and null is still returned;
            // only the move to the error page is skipped.
            if (navigateOnError)
                _navigationService.NavigateTo<ErrorPageViewModel>(error);

            return null;
        }
    }
}
