// Stand-in for the Revit API (host program, not rebuilt): documents and their elements, kept in memory.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Autodesk.Revit.ApplicationServices;

namespace Autodesk.Revit.DB
{
    public class ElementId
    {
        public ElementId(int id) { IntegerValue = id; }

        public int IntegerValue { get; }
    }

    public class Element : IDisposable
    {
        internal List<Parameter> ParameterList { get; } = new List<Parameter>();

        public ElementId Id { get; internal set; }
        public string Name { get; set; }

        public Parameter LookupParameter(string name) => ParameterList.FirstOrDefault(p => p.Definition.Name == name);

        /// <summary> Releases the wrapper only; the element stays in its document. </summary>
        public void Dispose() { }
    }

    public class Parameter
    {
        internal Parameter(Definition definition, object value)
        {
            Definition = definition;
            Value = value;
        }

        internal object Value { get; }

        public Definition Definition { get; }
        public string AsString() => Value as string;
        public double AsDouble() => Value as double? ?? 0;
        public int AsInteger() => Value as int? ?? 0;
    }

    public class Material : Element { }

    /// <summary> The project's information; Name is the project name. </summary>
    public class ProjectInfo : Element
    {
        public string Number { get; set; }
        public string ClientName { get; set; }
        public string Address { get; set; }
        public string BuildingName { get; set; }
        public string Author { get; set; }
        public string OrganizationName { get; set; }
    }

    public class Family : Element { }

    /// <summary> A type of a loaded family, with its type parameters and their values. </summary>
    public class FamilySymbol : Element
    {
        public Family Family { get; internal set; }
    }

    public class ElementSet { }

    public class DocumentSet : ReadOnlyCollection<Document>
    {
        internal DocumentSet(IEnumerable<Document> documents) : base(documents.ToList()) { }
    }

    public class FilteredElementCollector : IEnumerable<Element>
    {
        private readonly Document _document;
        private Type _class = typeof(Element);

        public FilteredElementCollector(Document document) { _document = document; }

        public FilteredElementCollector OfClass(Type type)
        {
            _class = type;
            return this;
        }

        public IEnumerator<Element> GetEnumerator() => _document.Elements.Where(_class.IsInstanceOfType).ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public enum FamilySource { Family }

    public interface IFamilyLoadOptions
    {
        bool OnFamilyFound(bool familyInUse, out bool overwriteParameterValues);
    }

    /// <summary>
    /// A project or family document. Family documents are read from and saved to files in the format of FamilyFile.cs;
    /// a project document lives in memory (Application.NewProjectDocument) and records the families loaded into it.
    /// </summary>
    public class Document
    {
        private readonly Application _application;
        private int _nextId = 1;

        internal Document(Application application, string pathName, bool isFamilyDocument)
        {
            _application = application;
            PathName = pathName ?? string.Empty;
            IsFamilyDocument = isFamilyDocument;
            if (isFamilyDocument)
                FamilyManager = new FamilyManager(this);
            else
                ProjectInformation = Add(new ProjectInfo());
        }

        internal List<Element> Elements { get; private set; } = new List<Element>();
        internal Transaction OpenTransaction { get; set; }
        internal int OpenGroups { get; set; }

        public string Title => Path.GetFileNameWithoutExtension(PathName);
        public string PathName { get; }
        public bool IsFamilyDocument { get; }
        public FamilyManager FamilyManager { get; }
        public ProjectInfo ProjectInformation { get; }

        public void Regenerate() => CheckModifiable();

        /// <summary> Saves a family document to its file; the previous file is kept as a backup "name.0001.rfa". </summary>
        public void Save()
        {
            if (PathName.Length == 0)
                throw new Exceptions.InvalidOperationException("The document has never been saved.");
            if (File.Exists(PathName))
            {
                string baseName = Path.GetFileNameWithoutExtension(PathName), extension = Path.GetExtension(PathName);
                int number = Directory.GetFiles(Path.GetDirectoryName(Path.GetFullPath(PathName)), $"{baseName}.????{extension}")
                    .Select(f => int.TryParse(Path.GetExtension(Path.GetFileNameWithoutExtension(f)).TrimStart('.'), out int n) ? n : 0)
                    .DefaultIfEmpty(0).Max() + 1;
                File.Copy(PathName, Path.Combine(Path.GetDirectoryName(Path.GetFullPath(PathName)), $"{baseName}.{number:D4}{extension}"));
            }
            Write(PathName);
        }

        /// <summary> Closes without saving: the add-in saves a family itself before it closes it. </summary>
        public bool Close(bool saveModified)
        {
            _application.CloseDocument(this);
            return true;
        }

        /// <summary>
        /// Loads a saved family file: the family and one FamilySymbol per type with the type parameters' values. When a family
        /// of the same name is there and the options allow the load, it stays with its other types: a type of the same name
        /// as one in the file is replaced by the file's type, values included, and a type only in the file is added.
        /// </summary>
        public bool LoadFamily(string filename, IFamilyLoadOptions familyLoadOptions, out Family family)
        {
            CheckModifiable();
            var file = FamilyFile.Read(filename);
            string name = Path.GetFileNameWithoutExtension(filename);
            family = null;
            var old = Elements.OfType<Family>().FirstOrDefault(f => f.Name == name);
            if (old != null && !familyLoadOptions.OnFamilyFound(false, out _))
                return false;
            Elements.RemoveAll(e => e is FamilySymbol s && s.Family == old && file.Types.Any(t => t.Name == s.Name));

            family = old ?? Add(new Family { Name = name });
            foreach (var type in file.Types)
            {
                var symbol = Add(new FamilySymbol { Name = type.Name, Family = family });
                foreach (var entry in file.Parameters.Where(p => !p.Instance))
                {
                    var definition = new InternalDefinition(entry.Name, new ForgeTypeId(entry.Spec ?? ""), new ForgeTypeId(entry.Group ?? ""));
                    object value = type.Values != null && type.Values.TryGetValue(entry.Name, out string text)
                        ? FamilyFile.FromText(text, SpecTypeId.StorageOf(definition.GetDataType()))
                        : null;
                    symbol.ParameterList.Add(new Parameter(definition, value));
                }
            }
            return true;
        }

        internal static Document OpenFamily(Application application, string pathName)
        {
            var file = FamilyFile.Read(pathName);
            var document = new Document(application, pathName, true);
            document.FamilyManager.Load(file);
            return document;
        }

        internal T Add<T>(T element) where T : Element
        {
            element.Id = new ElementId(_nextId++);
            Elements.Add(element);
            return element;
        }

        internal void CheckModifiable()
        {
            if (OpenTransaction == null)
                throw new Exceptions.ModificationOutsideTransactionException();
        }

        private void Write(string path)
        {
            if (!IsFamilyDocument)
                throw new Exceptions.InvalidOperationException("The stand-in keeps project documents in memory only.");
            if (OpenTransaction != null || OpenGroups > 0)
                throw new Exceptions.InvalidOperationException("The document cannot be saved while a transaction or transaction group is open.");
            FamilyManager.ToFile().Write(path);
        }

        /// <summary> The document's state, taken when a transaction or group starts and put back on roll-back. </summary>
        internal class Snapshot
        {
            internal List<Element> Elements;
            internal FamilyFile Family;
        }

        internal Snapshot TakeSnapshot() => new Snapshot { Elements = Elements.ToList(), Family = FamilyManager?.ToFile() };

        internal void Restore(Snapshot snapshot)
        {
            Elements = snapshot.Elements.ToList();
            if (snapshot.Family != null)
                FamilyManager.Load(snapshot.Family);
        }
    }
}
