/*
 * Exposes the current ProjectState with a StateChanged event carrying the new state, the open
 * Revit documents, and setup and reset methods that take a UIApplication.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using RevitPluginCore.Models.Enums;
using System;
using System.Collections.Generic;

namespace RevitPluginCore.Services.Revit.Interfaces
{
    public interface IProjectWatcher
    {
        ProjectState State { get; }
        IReadOnlyList<Document> OpenDocuments { get; }
        Document GetActiveOrSelectedDocument();
        void Reset(UIApplication uiApp);
        void InitializeWithUiApp(UIApplication uiApp);
        event Action<ProjectState> StateChanged;
    }
}
