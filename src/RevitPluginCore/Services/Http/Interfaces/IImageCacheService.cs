/*
 * Fetches an image by id as a WPF ImageSource, asynchronously.
 */
using System.Threading.Tasks;
using System.Windows.Media;

namespace RevitPluginCore.Services.Http.Interfaces
{
    public interface IImageCacheService
    {
        Task<ImageSource> GetImageAsync(int imageId);
    }
}
