// Stand-in for the Revit API (host program, not rebuilt): shared parameter files and their definitions.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Autodesk.Revit.DB
{
    /// <summary> A shared parameter: it has no group of its own (INVALID) and is added to the "Other" group. </summary>
    public class ExternalDefinition : Definition
    {
        internal ExternalDefinition(string name, ForgeTypeId spec, Guid guid) : base(name, spec, new ForgeTypeId())
        {
            GUID = guid;
        }

        public Guid GUID { get; }
        public BuiltInParameterGroup ParameterGroup => BuiltInParameterGroup.INVALID;
    }

    public class DefinitionGroup
    {
        internal List<Definition> DefinitionList { get; } = new List<Definition>();

        public IReadOnlyList<Definition> Definitions => DefinitionList;
    }

    /// <summary>
    /// A shared parameter file in Revit's text format: tab-separated lines, '#' comments, a "*KIND" line naming the
    /// columns of the KIND lines below it (*META, *GROUP ID NAME, *PARAM GUID NAME DATATYPE DATACATEGORY GROUP ...).
    /// </summary>
    public class DefinitionFile
    {
        /// <summary> DATATYPE names of the file and their specs. </summary>
        private static readonly Dictionary<string, ForgeTypeId> DataTypes = new Dictionary<string, ForgeTypeId>
        {
            ["TEXT"] = SpecTypeId.String.Text,
            ["LENGTH"] = SpecTypeId.Length,
            ["MASS"] = SpecTypeId.Mass,
            ["ELECTRICAL_POWER"] = SpecTypeId.ElectricalPower,
        };

        private DefinitionFile(List<DefinitionGroup> groups)
        {
            Groups = groups;
        }

        public IReadOnlyList<DefinitionGroup> Groups { get; }

        internal static DefinitionFile Read(string filename)
        {
            var columns = new Dictionary<string, string[]>();
            var groups = new Dictionary<string, DefinitionGroup>();
            try
            {
                foreach (string line in File.ReadAllLines(filename).Where(l => l.Trim().Length > 0 && !l.StartsWith("#")))
                {
                    string[] cells = line.Split('\t');
                    if (cells[0].StartsWith("*"))
                    {
                        columns[cells[0].Substring(1)] = cells;
                        continue;
                    }
                    string[] head = columns[cells[0]];
                    string Cell(string name) => Array.IndexOf(head, name) is int i && i >= 0 && i < cells.Length ? cells[i] : string.Empty;
                    if (cells[0] == "GROUP")
                        groups.Add(Cell("ID"), new DefinitionGroup());
                    else if (cells[0] == "PARAM")
                        groups[Cell("GROUP")].DefinitionList.Add(new ExternalDefinition(Cell("NAME"), DataTypes[Cell("DATATYPE")], Guid.Parse(Cell("GUID"))));
                }
            }
            catch (Exception ex) when (ex is KeyNotFoundException || ex is FormatException || ex is ArgumentException)
            {
                throw new Exceptions.InternalException("Error in readParamDatabase");
            }
            return new DefinitionFile(groups.Values.ToList());
        }
    }
}
