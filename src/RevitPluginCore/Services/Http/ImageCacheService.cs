/*
 * Caches image loads per image id, storing the pending task itself so that repeated requests for
 * one id share the same load.
 */
using RevitPluginCore.Services.Http.Interfaces;
using System.Collections.Concurrent;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Media;

namespace RevitPluginCore.Services.Http
{
    /// <summary>
    /// Сервис кэширования изображений
    /// </summary>
    internal class ImageCacheService : IImageCacheService
    {
        private readonly IHttpProvider _httpProvider;
        private readonly ConcurrentDictionary<int, Task<ImageSource>> _cache;

        public ImageCacheService(IHttpProvider httpProvider)
        {
            _httpProvider = httpProvider;
            _cache = new ConcurrentDictionary<int, Task<ImageSource>>();
        }

        public async Task<ImageSource> GetImageAsync(int imageId)
        {
            // The task is cached before it completes. A failed load therefore stays cached, and
            // later calls for the same id await the same failed task.
            return await _cache.GetOrAdd(
                imageId,
                _httpProvider.GetImageAsync);
        }
    }
}
