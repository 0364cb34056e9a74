// Stand-in for the Revit API (host program, not rebuilt): the application, its documents and document events.
using System;
using System.Collections.Generic;
using System.IO;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;

namespace Autodesk.Revit.ApplicationServices
{
    /// <summary> The session: a host creates it, opens documents through it and closes them with Document.Close. </summary>
    public class Application
    {
        private readonly List<Document> _documents = new List<Document>();

        public string VersionNumber { get; } = "2023";
        public string SharedParametersFilename { get; set; } = string.Empty;
        public DocumentSet Documents => new DocumentSet(_documents);

        public event EventHandler<DocumentOpenedEventArgs> DocumentOpened;
        public event EventHandler<DocumentClosingEventArgs> DocumentClosing;

        /// <summary> Reads SharedParametersFilename; null when no such file is set. </summary>
        public DefinitionFile OpenSharedParameterFile() =>
            string.IsNullOrEmpty(SharedParametersFilename) || !File.Exists(SharedParametersFilename)
                ? null
                : DefinitionFile.Read(SharedParametersFilename);

        /// <summary> Opens a family file of the stand-in's format (see FamilyFile.cs). </summary>
        public Document OpenDocumentFile(string fileName) => Open(Document.OpenFamily(this, fileName));

        /// <summary> Host: opens a project document kept in memory under the given path (the stand-in has no project files). </summary>
        public Document NewProjectDocument(string pathName) => Open(new Document(this, pathName, false));

        internal void CloseDocument(Document document)
        {
            DocumentClosing?.Invoke(this, new DocumentClosingEventArgs(document));
            _documents.Remove(document);
        }

        private Document Open(Document document)
        {
            _documents.Add(document);
            DocumentOpened?.Invoke(this, new DocumentOpenedEventArgs(document));
            return document;
        }
    }

    public class ControlledApplication
    {
        private readonly Application _application;

        public ControlledApplication(Application application) { _application = application; }

        public string VersionNumber => _application.VersionNumber;
    }
}

namespace Autodesk.Revit.DB.Events
{
    public class DocumentOpenedEventArgs : EventArgs
    {
        internal DocumentOpenedEventArgs(Document document) { Document = document; }

        public Document Document { get; }
    }

    public class DocumentClosingEventArgs : EventArgs
    {
        internal DocumentClosingEventArgs(Document document) { Document = document; }

        public Document Document { get; }
    }
}
