/*
 * Groups four services, each passed once to the constructor, behind IInfrastructureServices, so
 * callers reach HTTP, image caching, logging and project watching through one object.
 */
using RevitPluginCore.Services.Http.Interfaces;
using RevitPluginCore.Services.Revit.Interfaces;
using RevitPluginCore.Services.WPF.Interfaces;

namespace RevitPluginCore.Services
{
    internal class InfrastructureServices : IInfrastructureServices
    {
        /// <summary>
        /// Arguments are stored unchecked; get-only properties keep them fixed for this object's
        /// lifetime.
        /// </summary>
        public InfrastructureServices(IHttpProvider http, IImageCacheService imageCache, ILogService logger, IProjectWatcher watcher)
        {
            HttpService = http;
            ImageCacheService = imageCache;
            Logger = logger;
            ProjectWatcher = watcher;
        }

        public IHttpProvider HttpService { get; }

        public IImageCacheService ImageCacheService { get; }

        public ILogService Logger { get; }

        public IProjectWatcher ProjectWatcher { get; }
    }
}
