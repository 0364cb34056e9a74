// Stand-in for the Revit API (host program, not rebuilt): the stand-in's family file format.
//
// A family file (named *.rfa as Revit's) is UTF-8 JSON. The family's name is the file name without extension.
// {
//   "parameters": [
//     { "name": "Длина", "spec": "autodesk.spec.aec:length-2.0.0",
//       "group": "autodesk.parameter.group:general-1.0.0", "instance": false,
//       "guid": "6f1c2b1e-0d4a-4e55-9a57-3e3a8f0b9c11", "formula": "Ширина * 2" },
//     { "name": "Исполнение", "spec": "autodesk.spec:spec.string-2.0.0", "group": "", "instance": false }
//   ],
//   "types": [ { "name": "Тип 1", "values": { "Длина": "0.82", "Исполнение": "Н" } } ],
//   "currentType": "Тип 1"
// }
// - "parameters": "spec" is an id of SpecTypeId (Units.cs), "group" an id of a parameter group ("" is "Other"),
//   "guid" only for shared parameters, "formula" optional (kept as text, not evaluated).
// - "types": values as text by parameter name: text as is; numbers in Revit's internal units (feet, kilograms,
//   ...) with a '.' decimal point; integers as integers.
//   A parameter without a value in a type is left out. "currentType" is optional (default: the first type).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace Autodesk.Revit.DB
{
    [DataContract]
    internal class FamilyFile
    {
        private static readonly DataContractJsonSerializer Serializer = new DataContractJsonSerializer(
            typeof(FamilyFile), new DataContractJsonSerializerSettings { UseSimpleDictionaryFormat = true });

        [DataMember(Name = "parameters", Order = 0)] public List<ParameterEntry> Parameters;
        [DataMember(Name = "types", Order = 1)] public List<TypeEntry> Types;
        [DataMember(Name = "currentType", Order = 2, EmitDefaultValue = false)] public string CurrentType;

        [DataContract]
        internal class ParameterEntry
        {
            [DataMember(Name = "name", Order = 0)] public string Name;
            [DataMember(Name = "spec", Order = 1)] public string Spec;
            [DataMember(Name = "group", Order = 2)] public string Group;
            [DataMember(Name = "instance", Order = 3)] public bool Instance;
            [DataMember(Name = "guid", Order = 4, EmitDefaultValue = false)] public string Guid;
            [DataMember(Name = "formula", Order = 5, EmitDefaultValue = false)] public string Formula;
        }

        [DataContract]
        internal class TypeEntry
        {
            [DataMember(Name = "name", Order = 0)] public string Name;
            [DataMember(Name = "values", Order = 1)] public Dictionary<string, string> Values;
        }

        internal static FamilyFile Read(string path)
        {
            using var stream = File.OpenRead(path);
            var file = (FamilyFile)Serializer.ReadObject(stream);
            file.Parameters ??= new List<ParameterEntry>();
            file.Types ??= new List<TypeEntry>();
            return file;
        }

        internal void Write(string path)
        {
            using var stream = File.Create(path);
            Serializer.WriteObject(stream, this);
        }

        internal static string ToText(object value) => value is double number
            ? number.ToString("R", CultureInfo.InvariantCulture)
            : Convert.ToString(value, CultureInfo.InvariantCulture);

        internal static object FromText(string text, StorageType storageType) => storageType switch
        {
            StorageType.Double => double.Parse(text, CultureInfo.InvariantCulture),
            StorageType.Integer => int.Parse(text, CultureInfo.InvariantCulture),
            _ => text,
        };
    }
}
