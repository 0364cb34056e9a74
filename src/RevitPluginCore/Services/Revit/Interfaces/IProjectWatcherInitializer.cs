namespace RevitPluginCore.Services.Revit.Interfaces
{
    /// <summary>
    /// Внутренний интерфейс для инициализации ProjectWatcher
    /// </summary>
    internal interface IProjectWatcherInitializer
    {
        /// <summary>
        /// The interface is internal, so only this assembly can start watcher initialization.
        /// </summary>
        void InitializeWatcher();
    }
}
