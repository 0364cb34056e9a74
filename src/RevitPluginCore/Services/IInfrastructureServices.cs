/*
 * Bundles four shared services behind read-only properties: project watcher, HTTP provider, image
 * cache and logger.
 */
using RevitPluginCore.Services.Http.Interfaces;
using RevitPluginCore.Services.Revit.Interfaces;
using RevitPluginCore.Services.WPF.Interfaces;

namespace RevitPluginCore.Services
{
    public interface IInfrastructureServices
    {
        IProjectWatcher ProjectWatcher { get; }
        IHttpProvider HttpService { get; }
        IImageCacheService ImageCacheService { get; }
        ILogService Logger { get; }
    }
}
