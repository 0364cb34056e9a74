/*
 * Sets up the Revit add-in at startup. The logger is built first so every later step can report
 * failures; then the process is switched to per-monitor DPI awareness, DLLs under the add-in
 * folder are loaded if not yet loaded by simple name, and a ribbon tab, panel and large button
 * bound to the command class are created. Each step that can throw is caught and logged, so it
 * does not stop startup, and shutdown disposes the logger.
 */
using System;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI;
using RevitPluginCore.Infrastructure.Handlers;
using RevitPluginCore.Infrastructure.Managers;
using Serilog;
using System.IO;
using System.Linq;

namespace EquipmentSelection.Symerel.ExternalCommon
{
    [Transaction(TransactionMode.Manual)]
    public class EquipmentSelectionSymerelExternalApplication : IExternalApplication
    {
        public static readonly WindowManager SymerelWindowManager = new WindowManager();
        /// <summary>
        /// Root under the user's roaming application data; ConfigureLogging nests one log folder
        /// per Revit version beneath it.
        /// </summary>
        public static readonly string ServiceFolder = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            @"SymerelRevit\EquipmentSelection.Symerel");

        /// <summary>
        /// Null until OnStartup assigns it, so nothing may log through it before startup.
        /// </summary>
        public static ILogger Logger { get; private set; }

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern bool SetProcessDpiAwarenessContext(IntPtr dpiFlag);

        [System.Runtime.InteropServices.DllImport("shcore.dll")]
        private static extern int SetProcessDpiAwareness(int value);

        private const int DPI_AWARENESS_CONTEXT_PER_MONITOR_AWARE_V2 = -4;
        private const int PROCESS_PER_MONITOR_DPI_AWARE = 2;

        public Result OnStartup(UIControlledApplication application)
        {
            Logger = ConfigureLogging(application.ControlledApplication.VersionNumber);
            Logger.Information("------ Plugin starting ------");

            // PerMonitorV2 DPI awareness
            try
            {
                // The call returns false rather than throwing when the context is refused, and
                // only then is the older shcore setting tried; an entry point missing from the DLL
                // throws and lands in the catch below.
                if (!SetProcessDpiAwarenessContext(new IntPtr(DPI_AWARENESS_CONTEXT_PER_MONITOR_AWARE_V2)))
                {
                    SetProcessDpiAwareness(PROCESS_PER_MONITOR_DPI_AWARE);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "DPI awareness setup failed");
            }

            string assemblyLocation = Path.GetDirectoryName(
                System.Reflection.Assembly.GetExecutingAssembly().Location);
            // Scans subfolders too, so every bundled library beside the add-in is loaded up front
            // from its own path.
            string[] dllFiles = Directory.GetFiles(assemblyLocation, "*.dll", SearchOption.AllDirectories);

            foreach (string dllPath in dllFiles)
            {
                try
                {
                    string assemblyName = Path.GetFileNameWithoutExtension(dllPath);
                    // Matching is by exact, case-sensitive simple name, so a file whose name
                    // matches an assembly already loaded from elsewhere is skipped rather than
                    // loaded a second time.
                    bool alreadyLoaded = AppDomain.CurrentDomain.GetAssemblies()
                        .Any(a => a.GetName().Name == assemblyName);

                    if (!alreadyLoaded)
                    {
                        System.Reflection.Assembly.LoadFrom(dllPath);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Warning(ex, "Не удалось загрузить: {DllPath}", dllPath);
                }
            }

            string tabName = "Cyvevel";

            try
            {
                // Creating a tab whose name already exists throws; the error is logged and the
                // lookup below reuses the existing tab and panel.
                application.CreateRibbonTab(tabName);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Failed to create Ribbon tab: {TabName}", tabName);
            }

            RibbonPanel ribbonPanel = application.GetRibbonPanels(tabName).FirstOrDefault(p => p.Name == "Оборудование")
                ?? application.CreateRibbonPanel(tabName, "Оборудование");

            string assemblyPath = System.Reflection.Assembly.GetExecutingAssembly().Location;

            // The last argument must be the full name of the command class; Revit resolves it from
            // assemblyPath when the button is pressed.
            PushButtonData buttonData = new PushButtonData(
                "cmdShowEquipmentSelection.SymerelWindow",
                "Каталог",
                assemblyPath,
                "EquipmentSelection.Symerel.ExternalCommon.EquipmentSelectionSymerelExternalCommand");

            try
            {
                string assemblyName = System.Reflection.Assembly.GetExecutingAssembly().GetName().Name;
                // If the icon resource cannot be resolved or decoded, the button is still added,
                // only without a large image.
                Uri iconUri = ResourceUriHelper.GetResourceUri("/Img/EquipmentSelection.ico", assemblyName);
                System.Windows.Media.Imaging.BitmapImage iconImage = new System.Windows.Media.Imaging.BitmapImage(iconUri);
                buttonData.LargeImage = iconImage;
            }
            catch (Exception ex)
            {
                Logger.Warning(ex, "Failed to load button icon");
            }

            ribbonPanel.AddItem(buttonData);
            Logger.Information("------ Plugin started successfully ------");

            return Result.Succeeded;
        }

        public Result OnShutdown(UIControlledApplication application)
        {
            Logger.Information("Revit closed, plugin shutting down");
            // Disposing the logger flushes the async file sink.
            (Logger as IDisposable)?.Dispose();
            return Result.Succeeded;
        }

        private static ILogger ConfigureLogging(string versionNumber)
        {
            // For a version string V the file goes to ServiceFolder\V\logs\log-V-.txt, and daily
            // rolling puts the date between the trailing hyphen and the extension; a null version
            // drops that folder level and names files log--.txt.
            string logPath = Path.Combine(ServiceFolder, versionNumber ?? "",
                "logs", $"log-{versionNumber}-.txt");

            // Writes pass through a background queue so logging does not block the caller; each
            // file is capped at 1 GiB (1024 × 1024 × 1024 bytes), the newest 3 files are kept, and
            // shared mode lets several processes write the same file.
            return new LoggerConfiguration()
                .MinimumLevel.Debug()
                .Enrich.FromLogContext()
                .Enrich.WithProperty("Addon", "EquipmentSelection.Symerel")
                .WriteTo.Async(a => a.File(
                    new RelativePathFormatter(),
                    path: logPath,
                    rollingInterval: RollingInterval.Day,
                    fileSizeLimitBytes: 1024L * 1024 * 1024,
                    shared: true,
                    retainedFileCountLimit: 3
                ))
                .CreateLogger();
        }
    }
}
