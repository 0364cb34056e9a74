/*
 * Handles the Revit command that opens the plugin window, or brings an already open window
 * forward. When no window exists, Execute loads a JSON config named after the assembly, builds a
 * new dependency-injection container and blocks while remote version checks run. Parameter
 * mappings are loaded only if the first check passes. It then stores an external event in a shared
 * context, registers the window, opens the components page, resets the static project watcher and
 * shows the window. Any exception becomes a failed result whose message is the full exception
 * text.
 */
namespace EquipmentSelection.Symerel.ExternalCommon
{
    using Autodesk.Revit.Attributes;
    using Autodesk.Revit.UI;
    using EquipmentSelection.Symerel.ViewModels;
    using EquipmentSelection.Symerel.Views;
    using EquipmentSelectionCore.Services;
    using EquipmentSelectionCore.Services.Filter;
    using EquipmentSelectionCore.Services.Filter.Interfaces;
    using Microsoft.Extensions.DependencyInjection;
    using RevitPluginCore;
    using RevitPluginCore.Infrastructure;
    using RevitPluginCore.Infrastructure.Managers;
    using RevitPluginCore.Interfaces;
    using RevitPluginCore.Services;
    using RevitPluginCore.Services.Http;
    using RevitPluginCore.Services.Http.Interfaces;
    using RevitPluginCore.Services.Revit;
    using RevitPluginCore.Services.Revit.Interfaces;
    using RevitPluginCore.Services.WPF;
    using RevitPluginCore.Services.WPF.Interfaces;
    using RevitPluginCore.ViewModels;
    using RevitPluginCore.Views.Symerel;
    using System;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Threading.Tasks;
    using System.Windows;
    using View = System.Windows.Controls.ContentControl;

    /// <summary>
    /// Revit External Command: builds the service container
    /// and shows the main plugin window.
    /// </summary>
    [Autodesk.Revit.Attributes.TransactionAttribute(TransactionMode.Manual)]
    public class EquipmentSelectionSymerelExternalCommand : IExternalCommand
    {
        /// <summary>
        /// Read from the assembly's file version attribute and used both to pick up the config and
        /// as the window's version label.
        /// </summary>
        public readonly string Version = Assembly.GetExecutingAssembly()
        .GetCustomAttribute<AssemblyFileVersionAttribute>()?.Version!;

        /// <summary>
        /// Static, so every command run shares one watcher, and each new container registers this
        /// same instance as IProjectWatcher.
        /// </summary>
        public static readonly ProjectWatcher GlobalProjectWatcher = new ProjectWatcher();

        /// <summary>
        /// Executes Revit external command using DI.
        /// Configures services, resolves the main window, and shows it.
        /// </summary>
        public Result Execute(
            ExternalCommandData commandData,
            ref string? message,
            Autodesk.Revit.DB.ElementSet? elements)
        {
            try
            {
                var windowManager = EquipmentSelectionSymerelExternalApplication.SymerelWindowManager;
                var existingWindow = windowManager.GetWindow();
                // With a window already open, the command skips building a container, so repeated
                // clicks never create a second window.
                if (existingWindow != null)
                {
                    existingWindow.Activate();
                    return Result.Succeeded;
                }
                string version = this.Version;
                IAddonConfig config = LoadConfig(version);
                var services = this.ConfigureServices(commandData, config);
                var httpProvider = services.GetRequiredService<IHttpProvider>();
                var logger = services.GetRequiredService<ILogService>();
                bool healthCheck = false;
                // Running the checks on the thread pool and then blocking with GetResult keeps the
                // calling thread waiting until both finish, while their awaits resume on pool
                // threads rather than on the blocked caller.
                Task.Run(async () =>
                {
                    // healthCheck is set inside the task and read only after GetResult returns,
                    // and the plugin version check runs only when the FOP check succeeded.
                    healthCheck = await FileVersionsManager.CheckFopVersion(httpProvider, config, logger);

                    if (healthCheck)
                        await FileVersionsManager.CheckPluginVersion(httpProvider, version);
                }).GetAwaiter().GetResult();

                // On a failed check the mapper is resolved but never given the shared parameters
                // file.
                if (healthCheck)
                {
                    var mapper = services.GetRequiredService<IFopMapperService>();
                    string fopPath = commandData.Application.Application.SharedParametersFilename;
                    mapper.LoadMappings(fopPath);
                }

                var revitLoadingService = services.GetRequiredService<IRevitDataLoadingService>();
                var loadSymbolsEventHandler = new LoadSymbolsEventHandler(revitLoadingService);
                // The event and its handler go into the singleton context before the window and
                // its view models are resolved below.
                var loadSymbolsExternalEvent = ExternalEvent.Create(loadSymbolsEventHandler);
                var revitHandlerContext = services.GetRequiredService<IRevitHandlerContext>();
                revitHandlerContext.ExternalEvent = loadSymbolsExternalEvent;
                revitHandlerContext.Handler = loadSymbolsEventHandler;

                // MainWindow is transient, so this one resolve is the instance handed to both the
                // window manager and the focus service.
                var mainWindow = services.GetRequiredService<MainWindow>();
                windowManager.SetWindow(mainWindow);
                var windowFocus = services.GetRequiredService<IWindowFocusService>();
                windowFocus.RegisterMainWindow(mainWindow);

                var navigationService = services.GetRequiredService<INavigationService>();
                // A missing named control throws here and ends up in the catch below as a failed
                // result.
                var contentControl = mainWindow.FindName("MainContentControl") as View
                    ?? throw new InvalidOperationException("MainContentControl not found in MainWindow");
                navigationService.Initialize(contentControl);
                // The navigation factory maps ComponentsPageViewModel to a new ComponentsPage.
                navigationService.NavigateTo<ComponentsPageViewModel>();

                var application = commandData.Application;
                var watcher = EquipmentSelectionSymerelExternalCommand.GlobalProjectWatcher;
                // Reset comes before initialisation with the current UI application, so the shared
                // watcher is re-primed each time a new window opens.
                watcher.Reset(application);
                watcher.InitializeWithUiApp(application);

                mainWindow.Show();
                return Result.Succeeded;
            }
            catch (Exception ex)
            {
                // Revit shows this message when the command fails, and the null-conditional call
                // skips logging when no logger exists.
                message = ex.ToString();
                EquipmentSelectionSymerelExternalApplication.Logger?.Error(ex, "Command execution failed");
                return Result.Failed;
            }
        }


        /// <summary>
        /// Example: an assembly named "EquipmentSelection.Symerel" gives "&lt;dll
        /// folder&gt;/appsettings.symerel.json".
        /// </summary>
        private static IAddonConfig LoadConfig(string version)
        {
            string dllDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)!;
            string? assemblyName = Assembly.GetExecutingAssembly().GetName().Name;
            string clientSuffix = GetClientSuffix(assemblyName!);
            string configFileName = $"appsettings.{clientSuffix}.json";
            string configPath = Path.Combine(dllDirectory, configFileName);
            return AddonConfig.LoadFromFile(configPath, version);
        }

        /// <summary>
        /// Returns the last dot-separated segment in lower case, e.g. "EquipmentSelection.Symerel"
        /// gives "symerel", so the file is "appsettings.symerel.json".
        /// </summary>
        private static string GetClientSuffix(string assemblyName)
        {
            // Split always returns at least one element, so a name without dots is used whole,
            // lower-cased.
            var parts = assemblyName.Split('.');
            string? suffix = parts.LastOrDefault()?.ToLowerInvariant();
            return suffix!;
        }

        /// <summary>
        /// Configures IoC container with the plugin's services.
        /// </summary>
        private ServiceProvider ConfigureServices(
            ExternalCommandData commandData,
            IAddonConfig config)
        {
            // A fresh container is built for each new window, so its singletons live per window.
            // The exceptions are the instances passed in ready-made: config, command data, the
            // static watcher and the logger.
            var services = new ServiceCollection();

            services.AddSingleton(config);
            services.AddSingleton(commandData);
            services.AddSingleton(commandData.Application);
            services.AddSingleton(commandData.Application.Application);
            services.AddSingleton<IProjectWatcher>(GlobalProjectWatcher);
            // The application's static logger instance is registered as it is.
            services.AddSingleton(EquipmentSelectionSymerelExternalApplication.Logger);
            services.AddSingleton<ILogService, LogService>();

            services.AddSingleton<IRevitHandlerContext, RevitHandlerContext>();
            services.AddSingleton<IRevitDataLoadingService, RevitDataLoadingService>();
            services.AddSingleton<IHttpProvider, HttpProvider>();
            services.AddSingleton<IImageCacheService, ImageCacheService>();
            services.AddSingleton<ILoadingService, LoadingService>();
            services.AddSingleton<IWindowFocusService, WindowFocusService>();
            services.AddSingleton<IDialogService, DialogService>();
            services.AddSingleton<IFopMapperService, FopMapperService>();
            services.AddSingleton<ICompatibleElementService, CompatibleElementService>();
            services.AddSingleton<IResolvedEquipmentParameterService, ResolvedEquipmentParameterService>();
            services.AddSingleton<IFilterService, FilterService>();
            services.AddSingleton<IGeneralParameterValueBuilderService, GeneralParameterValueBuilderService>();

            // Transient registrations give a new instance on every resolve, but these receive the
            // shared singletons above.
            services.AddTransient<IEquipmentDataService, EquipmentDataService>();
            services.AddTransient<IInfrastructureServices, InfrastructureServices>();

            services.AddTransient<MainViewModel>();
            services.AddTransient<ComponentsPageViewModel>();
            services.AddTransient<EquipmentSymbolsPageViewModel>();
            services.AddTransient<ErrorPageViewModel>();

            // The factory sets the view model and writes "v" plus the assembly file version into
            // the window's label.
            services.AddTransient<MainWindow>(provider =>
            {
                var viewModel = provider.GetRequiredService<MainViewModel>();
                var window = new MainWindow { DataContext = viewModel };
                window.VersionLabel.Content = $"v{Version}";
                return window;
            });

            // These page registrations attach view models as DataContext when a page is resolved
            // from the container.
            services.AddTransient<ComponentsPage>(provider =>
                new ComponentsPage { DataContext = provider.GetRequiredService<ComponentsPageViewModel>() });

            services.AddTransient<EquipmentSymbolsPage>(provider =>
                new EquipmentSymbolsPage { DataContext = provider.GetRequiredService<EquipmentSymbolsPageViewModel>() });

            services.AddTransient<ErrorPage>(provider =>
                new ErrorPage { DataContext = provider.GetRequiredService<ErrorPageViewModel>() });

            services.AddSingleton<INavigationService>(provider =>
            {
                // This factory builds pages with new, not through the page registrations above,
                // and sets no DataContext. The provider is passed to NavigationService as a
                // separate argument.
                return new NavigationService(viewModelType =>
                {
                    if (viewModelType == typeof(ComponentsPageViewModel)) return new ComponentsPage();
                    if (viewModelType == typeof(EquipmentSymbolsPageViewModel)) return new EquipmentSymbolsPage();
                    if (viewModelType == typeof(ErrorPageViewModel)) return new ErrorPage();
                    // Any view-model type other than the three listed throws.
                    throw new InvalidOperationException("Unknown ViewModel");
                }, provider);
            });

            return services.BuildServiceProvider();
        }
    }
}
