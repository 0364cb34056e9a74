// Stand-in for the Revit API (host program, not rebuilt): type ids of specs, groups and units, unit conversion and labels.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace Autodesk.Revit.DB
{
    public enum StorageType { None, Integer, Double, String, ElementId }

    /// <summary> Identifier of a spec, unit or parameter group, e.g. "autodesk.unit.unit:millimeters-1.0.1". </summary>
    public class ForgeTypeId
    {
        public ForgeTypeId() : this(string.Empty) { }

        public ForgeTypeId(string typeId)
        {
            TypeId = typeId ?? throw new Exceptions.ArgumentNullException(nameof(typeId));
        }

        public string TypeId { get; }

        /// <summary> The id without its version suffix: lookups here ignore the version. </summary>
        internal string Key => Regex.Replace(TypeId, @"-\d+(\.\d+)*$", string.Empty);
    }

    /// <summary>
    /// Specs (data types). The catalogue names them by property path: "Length", "String.Text", "Int.Integer", "Boolean.YesNo".
    /// </summary>
    public static class SpecTypeId
    {
        public static ForgeTypeId Length => new("autodesk.spec.aec:length-2.0.0");
        public static ForgeTypeId Mass => new("autodesk.spec.aec.structural:mass-2.0.0");
        public static ForgeTypeId ElectricalPower => new("autodesk.spec.aec.electrical:electricalPower-2.0.0");

        public static class String
        {
            public static ForgeTypeId Text => new("autodesk.spec:spec.string-2.0.0");
        }

        public static class Int
        {
            public static ForgeTypeId Integer => new("autodesk.spec:spec.int64-2.0.0");
        }

        public static class Boolean
        {
            public static ForgeTypeId YesNo => new("autodesk.spec:spec.bool-1.0.0");
        }

        /// <summary> Every spec above by its version-free id. </summary>
        private static readonly Dictionary<string, ForgeTypeId> All = new[] { typeof(SpecTypeId) }
            .Concat(typeof(SpecTypeId).GetNestedTypes())
            .SelectMany(t => t.GetProperties(BindingFlags.Public | BindingFlags.Static))
            .Select(p => (ForgeTypeId)p.GetValue(null))
            .ToDictionary(id => id.Key);

        internal static bool IsSpec(ForgeTypeId id) => id != null && All.ContainsKey(id.Key);

        internal static StorageType StorageOf(ForgeTypeId spec) =>
            spec.Key == String.Text.Key ? StorageType.String
            : spec.Key == Int.Integer.Key || spec.Key == Boolean.YesNo.Key ? StorageType.Integer
            : StorageType.Double;
    }

    /// <summary> Parameter groups; other groups come as ids, e.g. "autodesk.parameter.group:mechanical-1.0.0". </summary>
    public static class GroupTypeId
    {
        public static ForgeTypeId General => new("autodesk.parameter.group:general-1.0.0");

        /// <summary> User-assignable groups by version-free id with their labels; "" is the "Other" group. </summary>
        internal static readonly Dictionary<string, string> Labels = new()
        {
            [""] = "Прочее",
            ["autodesk.parameter.group:general"] = "Общие",
            ["autodesk.parameter.group:identityData"] = "Идентификация",
        };
    }

    public static class UnitUtils
    {
        /// <summary>
        /// Internal units (feet, kilograms, seconds) per one given unit, by version-free unit id
        /// "autodesk.unit.unit:NAME".
        /// </summary>
        private static readonly Dictionary<string, double> Factors = new Dictionary<string, double>
        {
            ["millimeters"] = 1 / 304.8,
            ["kilograms"] = 1,
            ["kilowatts"] = 1000 / 0.09290304,
        }.ToDictionary(kv => "autodesk.unit.unit:" + kv.Key, kv => kv.Value);

        public static double ConvertToInternalUnits(double value, ForgeTypeId unitTypeId)
        {
            if (unitTypeId == null)
                throw new Exceptions.ArgumentNullException(nameof(unitTypeId));
            if (!Factors.TryGetValue(unitTypeId.Key, out double factor))
                throw new Exceptions.ArgumentException($"\"{unitTypeId.TypeId}\" is not a unit.");
            return value * factor;
        }
    }

    public static class LabelUtils
    {
        public static string GetLabelForGroup(ForgeTypeId groupTypeId)
        {
            if (groupTypeId == null)
                throw new Exceptions.ArgumentNullException(nameof(groupTypeId));
            return GroupTypeId.Labels.TryGetValue(groupTypeId.Key, out string label)
                ? label
                : throw new Exceptions.ArgumentException($"\"{groupTypeId.TypeId}\" is not a parameter group.");
        }
    }
}
