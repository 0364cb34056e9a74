// Stand-in for the Revit API (host program, not rebuilt): the UI side - applications, commands, external events, dialogs.
using System;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI.Events;

namespace Autodesk.Revit.UI
{
    public enum Result { Failed = -1, Succeeded = 0 }

    public interface IExternalApplication
    {
        Result OnStartup(UIControlledApplication application);
        Result OnShutdown(UIControlledApplication application);
    }

    public interface IExternalCommand
    {
        Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
    }

    public class ExternalCommandData
    {
        /// <summary> Host: the data Revit hands a command run from the ribbon. </summary>
        public ExternalCommandData(UIApplication application) { Application = application; }

        public UIApplication Application { get; }
    }

    public class UIDocument
    {
        public UIDocument(Document document) { Document = document; }

        public Document Document { get; }
    }

    /// <summary>
    /// The UI session over an Application. The last one created is the one external events run with.
    /// </summary>
    public class UIApplication
    {
        public UIApplication(Application application)
        {
            Application = application;
            application.DocumentClosing += OnDocumentClosing;
            Current = this;
        }

        internal static UIApplication Current { get; private set; }

        public Application Application { get; }
        public UIDocument ActiveUIDocument { get; private set; }

        public event EventHandler<ViewActivatedEventArgs> ViewActivated;

        /// <summary> Host: makes an open document the active one, as when the user activates one of its views. </summary>
        public UIDocument ActivateDocument(Document document)
        {
            ActiveUIDocument = new UIDocument(document);
            ViewActivated?.Invoke(this, new ViewActivatedEventArgs(document));
            return ActiveUIDocument;
        }

        private void OnDocumentClosing(object sender, DocumentClosingEventArgs e)
        {
            if (ActiveUIDocument?.Document == e.Document)
                ActiveUIDocument = null;
        }
    }

    public interface IExternalEventHandler
    {
        void Execute(UIApplication app);
    }

    /// <summary> Revit runs a raised event when it is idle; the stand-in runs it at once with the current UIApplication. </summary>
    public class ExternalEvent
    {
        private readonly IExternalEventHandler _handler;

        private ExternalEvent(IExternalEventHandler handler) { _handler = handler; }

        public static ExternalEvent Create(IExternalEventHandler handler) => new ExternalEvent(handler);

        public void Raise() => _handler.Execute(UIApplication.Current);
    }

    public enum TaskDialogIcon { TaskDialogIconWarning, TaskDialogIconError, TaskDialogIconInformation }

    /// <summary> Prints the dialog's texts to the console instead of showing it. </summary>
    public class TaskDialog
    {
        public TaskDialog(string title) { Title = title; }

        public string Title { get; }
        public string MainInstruction { get; set; }
        public string MainContent { get; set; }
        public string ExpandedContent { get; set; }
        public TaskDialogIcon MainIcon { get; set; }

        public static void Show(string title, string mainInstruction) =>
            new TaskDialog(title) { MainInstruction = mainInstruction }.Show();

        public void Show()
        {
            Console.WriteLine($"[TaskDialog] {Title} ({MainIcon})");
            foreach (string text in new[] { MainInstruction, MainContent, ExpandedContent })
                if (!string.IsNullOrEmpty(text))
                    Console.WriteLine(text);
        }
    }
}

namespace Autodesk.Revit.UI.Events
{
    public class ViewActivatedEventArgs : EventArgs
    {
        internal ViewActivatedEventArgs(Document document) { Document = document; }

        public Document Document { get; }
    }
}
