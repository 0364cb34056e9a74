// Stand-in for the Revit API (host program, not rebuilt): family types, family parameters and their definitions.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Autodesk.Revit.DB
{
    /// <summary>
    /// Only INVALID exists here, while Revit's enum names every built-in parameter.
    /// </summary>
    public enum BuiltInParameter { INVALID = -1 }

    /// <summary>
    /// Only INVALID exists here, while Revit's enum lists its parameter groups as PG_ values.
    /// </summary>
    public enum BuiltInParameterGroup { INVALID = -1 }

    public abstract class Definition
    {
        private readonly ForgeTypeId _spec;
        private readonly ForgeTypeId _group;

        internal Definition(string name, ForgeTypeId spec, ForgeTypeId group)
        {
            Name = name;
            _spec = spec;
            _group = group;
        }

        public string Name { get; }
        public ForgeTypeId GetDataType() => _spec;
        public ForgeTypeId GetGroupTypeId() => _group;
    }

    /// <summary> Definition of a parameter inside a document; the stand-in's parameters are never built-in. </summary>
    public class InternalDefinition : Definition
    {
        internal InternalDefinition(string name, ForgeTypeId spec, ForgeTypeId group) : base(name, spec, group) { }

        public BuiltInParameter BuiltInParameter => BuiltInParameter.INVALID;
    }

    public class FamilyParameter
    {
        internal FamilyParameter(InternalDefinition definition, bool isInstance, Guid? guid)
        {
            Definition = definition;
            IsInstance = isInstance;
            SharedGuid = guid;
        }

        internal Guid? SharedGuid { get; }

        public Definition Definition { get; }
        public bool IsInstance { get; }
        public bool IsShared => SharedGuid.HasValue;
        /// <summary> Kept as text only: the stand-in does not evaluate formulas. </summary>
        public string Formula { get; internal set; }
        public bool IsDeterminedByFormula => Formula != null;
        /// <summary>
        /// The storage type comes from the spec alone: text gives String, integer and yes/no give
        /// Integer, and every other spec gives Double. Revit also has parameters that store
        /// ElementId, such as materials, but no spec here yields ElementId.
        /// </summary>
        public StorageType StorageType => SpecTypeId.StorageOf(Definition.GetDataType());
    }

    public class FamilyType
    {
        internal FamilyType(string name) { Name = name; }

        internal Dictionary<FamilyParameter, object> Values { get; } = new Dictionary<FamilyParameter, object>();

        public string Name { get; }
    }

    public class FamilyTypeSet : ReadOnlyCollection<FamilyType>
    {
        internal FamilyTypeSet(IEnumerable<FamilyType> types) : base(types.ToList()) { }
    }

    public class FamilyParameterSet : ReadOnlyCollection<FamilyParameter>
    {
        internal FamilyParameterSet(IEnumerable<FamilyParameter> parameters) : base(parameters.ToList()) { }
    }

    /// <summary> Types, parameters and values of a family document; every change needs a started transaction. </summary>
    public class FamilyManager
    {
        private readonly Document _document;
        private readonly List<FamilyParameter> _parameters = new List<FamilyParameter>();
        private readonly List<FamilyType> _types = new List<FamilyType>();
        private FamilyType _currentType;

        internal FamilyManager(Document document) { _document = document; }

        public FamilyTypeSet Types => new FamilyTypeSet(_types);
        public FamilyParameterSet Parameters => new FamilyParameterSet(_parameters);

        public FamilyType CurrentType
        {
            get => _currentType;
            set
            {
                _document.CheckModifiable();
                _currentType = _types.Contains(value) ? value : throw new Exceptions.ArgumentException("The type does not belong to this family.");
            }
        }

        /// <summary> The new type takes the current type's values and becomes current. </summary>
        public FamilyType NewType(string typeName)
        {
            _document.CheckModifiable();
            if (string.IsNullOrEmpty(typeName) || _types.Any(t => t.Name == typeName))
                throw new Exceptions.ArgumentException($"The type name \"{typeName}\" is empty or already in use.");
            var type = new FamilyType(typeName);
            foreach (var value in _currentType?.Values ?? new Dictionary<FamilyParameter, object>())
                type.Values[value.Key] = value.Value;
            _types.Add(type);
            return _currentType = type;
        }

        public void DeleteCurrentType()
        {
            _document.CheckModifiable();
            if (_currentType == null)
                throw new Exceptions.InvalidOperationException("The family has no current type.");
            _types.Remove(_currentType);
            _currentType = _types.FirstOrDefault();
        }

        public FamilyParameter get_Parameter(string name) => _parameters.FirstOrDefault(p => p.Definition.Name == name);

        public FamilyParameter get_Parameter(Guid guid) => _parameters.FirstOrDefault(p => p.SharedGuid == guid);

        /// <summary>
        /// This is true only for the three groups in GroupTypeId.Labels ("Other", general and
        /// identityData), matched by version-free id. Revit accepts many more groups, such as
        /// Dimensions or Constraints.
        /// </summary>
        public bool IsUserAssignableParameterGroup(ForgeTypeId groupTypeId) =>
            GroupTypeId.Labels.ContainsKey((groupTypeId ?? throw new Exceptions.ArgumentNullException(nameof(groupTypeId))).Key);

        /// <summary> Adds a shared parameter; INVALID, the group of a shared definition, is the "Other" group. </summary>
        public FamilyParameter AddParameter(ExternalDefinition familyDefinition, BuiltInParameterGroup parameterGroup, bool isInstance) =>
            Add(new FamilyParameter(new InternalDefinition(familyDefinition.Name, familyDefinition.GetDataType(), new ForgeTypeId()),
                isInstance, familyDefinition.GUID));

        public FamilyParameter AddParameter(string parameterName, ForgeTypeId groupTypeId, ForgeTypeId specTypeId, bool isInstance) =>
            Add(new FamilyParameter(new InternalDefinition(parameterName, specTypeId, groupTypeId), isInstance, null));

        /// <summary> Replaces a family parameter by a shared one; the types keep their values. </summary>
        public FamilyParameter ReplaceParameter(FamilyParameter currentParameter, ExternalDefinition familyDefinition, ForgeTypeId groupTypeId, bool isInstance) =>
            Replace(currentParameter, new FamilyParameter(
                new InternalDefinition(familyDefinition.Name, familyDefinition.GetDataType(), groupTypeId), isInstance, familyDefinition.GUID));

        /// <summary> Replaces a shared parameter by a new family parameter of that name; the types keep their values. </summary>
        public FamilyParameter ReplaceParameter(FamilyParameter currentParameter, string parameterName, ForgeTypeId groupTypeId, bool isInstance)
        {
            if (!currentParameter.IsShared)
                throw new Exceptions.ArgumentException("Only a shared parameter can be replaced by a family parameter.");
            return Replace(currentParameter, new FamilyParameter(
                new InternalDefinition(parameterName, currentParameter.Definition.GetDataType(), groupTypeId), isInstance, null));
        }

        public void SetFormula(FamilyParameter familyParameter, string formula)
        {
            Check(familyParameter);
            // Any text is stored unchecked here. Revit parses the formula, throws when it is
            // invalid, and then lets the formula drive the parameter's value.
            familyParameter.Formula = string.IsNullOrEmpty(formula) ? null : formula;
        }

        public void Set(FamilyParameter familyParameter, string value) => SetValue(familyParameter, StorageType.String, value);
        public void Set(FamilyParameter familyParameter, double value) => SetValue(familyParameter, StorageType.Double, value);
        public void Set(FamilyParameter familyParameter, int value) => SetValue(familyParameter, StorageType.Integer, value);
        /// <summary>
        /// No spec here stores ElementId, so this overload always throws. Revit uses it to set
        /// ElementId parameters such as materials.
        /// </summary>
        public void Set(FamilyParameter familyParameter, ElementId value) => SetValue(familyParameter, StorageType.ElementId, value);

        private void SetValue(FamilyParameter parameter, StorageType storageType, object value)
        {
            Check(parameter);
            if (parameter.StorageType != storageType)
                throw new Exceptions.ArgumentException($"The parameter \"{parameter.Definition.Name}\" does not store {storageType}.");
            if (parameter.IsDeterminedByFormula)
                throw new Exceptions.InvalidOperationException($"The parameter \"{parameter.Definition.Name}\" is determined by a formula.");
            if (_currentType == null)
                throw new Exceptions.InvalidOperationException("The family has no current type.");
            _currentType.Values[parameter] = value;
        }

        private void Check(FamilyParameter parameter)
        {
            _document.CheckModifiable();
            if (!_parameters.Contains(parameter))
                throw new Exceptions.ArgumentException("The parameter does not belong to this family.");
        }

        private FamilyParameter Add(FamilyParameter parameter, FamilyParameter replaced = null)
        {
            _document.CheckModifiable();
            var definition = parameter.Definition;
            if (string.IsNullOrWhiteSpace(definition.Name) || _parameters.Any(p => p != replaced && p.Definition.Name == definition.Name))
                throw new Exceptions.ArgumentException($"The parameter name \"{definition.Name}\" is empty or already in use.");
            if (parameter.IsShared && _parameters.Any(p => p != replaced && p.SharedGuid == parameter.SharedGuid))
                throw new Exceptions.ArgumentException($"A parameter with GUID {parameter.SharedGuid} already exists.");
            if (!IsUserAssignableParameterGroup(definition.GetGroupTypeId()))
                throw new Exceptions.ArgumentException($"\"{definition.GetGroupTypeId().TypeId}\" is not a user-assignable parameter group.");
            if (!SpecTypeId.IsSpec(definition.GetDataType()))
                throw new Exceptions.ArgumentException($"\"{definition.GetDataType()?.TypeId}\" is not a spec.");
            if (replaced == null)
                _parameters.Add(parameter);
            return parameter;
        }

        private FamilyParameter Replace(FamilyParameter current, FamilyParameter replacement)
        {
            Check(current);
            if (current.IsDeterminedByFormula)
                throw new Exceptions.ArgumentException($"The parameter \"{current.Definition.Name}\" is determined by a formula.");
            if (current.StorageType != replacement.StorageType)
                throw new Exceptions.ArgumentException($"The parameter \"{current.Definition.Name}\" and its replacement store different types.");
            Add(replacement, current);
            _parameters[_parameters.IndexOf(current)] = replacement;
            foreach (var type in _types.Where(t => t.Values.ContainsKey(current)))
            {
                type.Values[replacement] = type.Values[current];
                type.Values.Remove(current);
            }
            return replacement;
        }

        /// <summary> The family's state in the file format (see FamilyFile.cs). </summary>
        internal FamilyFile ToFile() => new FamilyFile
        {
            Parameters = _parameters.Select(p => new FamilyFile.ParameterEntry
            {
                Name = p.Definition.Name,
                Spec = p.Definition.GetDataType().TypeId,
                Group = p.Definition.GetGroupTypeId().TypeId,
                Instance = p.IsInstance,
                Guid = p.SharedGuid?.ToString(),
                Formula = p.Formula,
            }).ToList(),
            Types = _types.Select(t => new FamilyFile.TypeEntry
            {
                Name = t.Name,
                Values = t.Values.ToDictionary(v => v.Key.Definition.Name, v => FamilyFile.ToText(v.Value)),
            }).ToList(),
            CurrentType = _currentType?.Name,
        };

        /// <summary> Replaces the family's state by that of a file. </summary>
        internal void Load(FamilyFile file)
        {
            _parameters.Clear();
            _types.Clear();
            foreach (var entry in file.Parameters)
            {
                var definition = new InternalDefinition(entry.Name, new ForgeTypeId(entry.Spec ?? ""), new ForgeTypeId(entry.Group ?? ""));
                var guid = entry.Guid == null ? (Guid?)null : Guid.Parse(entry.Guid);
                _parameters.Add(new FamilyParameter(definition, entry.Instance, guid) { Formula = entry.Formula });
            }
            foreach (var entry in file.Types)
            {
                var type = new FamilyType(entry.Name);
                foreach (var value in entry.Values ?? new Dictionary<string, string>())
                {
                    var parameter = get_Parameter(value.Key)
                        ?? throw new Exceptions.InvalidOperationException($"The type \"{entry.Name}\" has a value of an unknown parameter \"{value.Key}\".");
                    type.Values[parameter] = FamilyFile.FromText(value.Value, parameter.StorageType);
                }
                _types.Add(type);
            }
            _currentType = _types.FirstOrDefault(t => t.Name == file.CurrentType) ?? _types.FirstOrDefault();
        }
    }
}
