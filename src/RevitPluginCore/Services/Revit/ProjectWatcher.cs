using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using RevitPluginCore.Models.Enums;
using RevitPluginCore.Services.Revit.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RevitPluginCore.Services.Revit
{
    /// <summary>
    /// Следит за открытыми проектами Revit по событиям открытия, закрытия документов и активации вида.
    /// Документы семейств не учитываются.
    /// </summary>
    public class ProjectWatcher : IProjectWatcher, IProjectWatcherInitializer
    {
        private readonly List<Document> _openDocuments = new List<Document>();
        private UIApplication _uiApp;
        private Document _activeDocument;

        public ProjectState State { get; private set; } = ProjectState.NoDocuments;
        public IReadOnlyList<Document> OpenDocuments => _openDocuments;

        public event Action<ProjectState> StateChanged;

        public Document GetActiveOrSelectedDocument() => _activeDocument ?? _openDocuments.FirstOrDefault();

        /// <summary>
        /// Отписывается от прежнего приложения и сбрасывает состояние.
        /// </summary>
        public void Reset(UIApplication uiApp)
        {
            if (_uiApp != null)
            {
                _uiApp.Application.DocumentOpened -= OnDocumentOpened;
                _uiApp.Application.DocumentClosing -= OnDocumentClosing;
                _uiApp.ViewActivated -= OnViewActivated;
            }

            _uiApp = uiApp;
            _openDocuments.Clear();
            _activeDocument = null;
            State = ProjectState.NoDocuments;
        }

        public void InitializeWithUiApp(UIApplication uiApp)
        {
            _uiApp = uiApp;
            InitializeWatcher();
        }

        /// <summary>
        /// Подписывается на события и берёт уже открытые проекты.
        /// </summary>
        public void InitializeWatcher()
        {
            _uiApp.Application.DocumentOpened += OnDocumentOpened;
            _uiApp.Application.DocumentClosing += OnDocumentClosing;
            _uiApp.ViewActivated += OnViewActivated;

            foreach (Document document in _uiApp.Application.Documents)
                AddDocument(document);
            _activeDocument = _openDocuments.FirstOrDefault(d => d == _uiApp.ActiveUIDocument?.Document);

            UpdateState(false);
        }

        private void OnDocumentOpened(object sender, DocumentOpenedEventArgs e)
        {
            if (AddDocument(e.Document))
                UpdateState(false);
        }

        private void OnDocumentClosing(object sender, DocumentClosingEventArgs e)
        {
            if (!_openDocuments.Remove(e.Document))
                return;

            bool wasActive = e.Document == _activeDocument;
            if (wasActive)
                _activeDocument = null;

            UpdateState(wasActive);
        }

        private void OnViewActivated(object sender, ViewActivatedEventArgs e)
        {
            if (e.Document == null || e.Document.IsFamilyDocument)
                return;

            AddDocument(e.Document);
            _activeDocument = e.Document;
            UpdateState(false);
        }

        private bool AddDocument(Document document)
        {
            if (document == null || document.IsFamilyDocument || _openDocuments.Contains(document))
                return false;

            _openDocuments.Add(document);
            return true;
        }

        /// <summary>
        /// Закрытие активного документа при оставшихся открытых даёт ActiveDocumentClosed.
        /// </summary>
        private void UpdateState(bool activeClosed)
        {
            if (_openDocuments.Count == 0)
                State = ProjectState.NoDocuments;
            else if (activeClosed)
                State = ProjectState.ActiveDocumentClosed;
            else
                State = _openDocuments.Count == 1 ? ProjectState.SingleDocument : ProjectState.MultipleDocuments;

            StateChanged?.Invoke(State);
        }
    }
}
