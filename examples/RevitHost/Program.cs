// Example host: does Revit's part with the Revit stand-in - reads the add-in's manifest, starts its
// application, opens a project document, runs the ribbon button's command and keeps the window's
// message loop until the window closes. WPF runs on Windows only; on Linux this only builds.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Threading;
using System.Xml.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using RevitPluginCore.Infrastructure.Managers;

namespace RevitHost
{
    internal static class Program
    {
        [STAThread]
        private static int Main()
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory;

            // Revit reads the manifest and creates the application class named there.
            XElement addIn = XDocument.Load(Path.Combine(folder, "EquipmentSelection.Symerel.addin")).Root.Element("AddIn");
            Assembly addInAssembly = Assembly.LoadFrom(Path.Combine(folder, (string)addIn.Element("Assembly")));
            Type applicationType = addInAssembly.GetType((string)addIn.Element("FullClassName"), true);
            var externalApplication = (IExternalApplication)Activator.CreateInstance(applicationType);

            var application = new Application();
            var startup = new UIControlledApplication(application);
            Console.WriteLine($"OnStartup: {externalApplication.OnStartup(startup)}");

            // A project document is open and active when the user presses the button.
            var uiApplication = new UIApplication(application);
            uiApplication.ActivateDocument(application.NewProjectDocument(Path.Combine(folder, "Проект.rvt")));

            PushButton button = startup.GetRibbonPanels("Cyvevel")
                .SelectMany(panel => panel.GetItems())
                .OfType<PushButton>()
                .First();
            Type commandType = Assembly.LoadFrom(button.AssemblyName).GetType(button.ClassName, true);
            var command = (IExternalCommand)Activator.CreateInstance(commandType);

            string message = null;
            Result result = command.Execute(new ExternalCommandData(uiApplication), ref message, new ElementSet());
            Console.WriteLine($"{button.ItemText}: {result} {message}");

            // The command shows the window without a loop of its own (Revit has one); the loop
            // runs here until the window closes.
            var windowManager = (WindowManager)applicationType.GetField("SymerelWindowManager").GetValue(null);
            var window = windowManager.GetWindow();
            if (window != null)
            {
                window.Closed += (s, e) => Dispatcher.CurrentDispatcher.InvokeShutdown();
                Dispatcher.Run();
            }

            Console.WriteLine($"OnShutdown: {externalApplication.OnShutdown(startup)}");
            return result == Result.Succeeded ? 0 : 1;
        }
    }
}
