// Stand-in for the maker's catalogue server: reads catalogue.json and shapes its entries as the add-in's DTOs.
using System.Globalization;
using System.Text;
using System.Text.Json.Nodes;

namespace CatalogueServer;

internal class Catalogue
{
    public JsonObject Root { get; }

    public Catalogue(string path) => Root = JsonNode.Parse(File.ReadAllText(path)).AsObject();

    public IEnumerable<JsonObject> Equipments => Root["Equipments"].AsArray().Select(e => e.AsObject());

    public JsonObject Equipment(int id) => Equipments.FirstOrDefault(e => (int)e["Id"] == id);

    public bool HasClient(string client) => Root["Clients"].AsArray().Any(n => (string)n == client);

    private static JsonArray List(JsonNode node, string name) => node[name] as JsonArray ?? new JsonArray();

    private static JsonObject ById(JsonNode list, string idName, int id) => list.AsArray().FirstOrDefault(n => (int)n[idName] == id)?.AsObject();

    /// <summary>A catalogue parameter as ParameterDto (without its option list).</summary>
    public JsonObject Parameter(int id)
    {
        var p = ById(Root["Parameters"], "ParameterId", id).DeepClone().AsObject();
        p.Remove("Options");
        return p;
    }

    /// <summary>
    /// A ParameterOptionDto from a reference: [parameterId, optionId] or {"P": .., "O": .., other fields copied as they are}.
    /// </summary>
    public JsonObject Option(JsonNode reference)
    {
        bool pair = reference is JsonArray;
        int p = pair ? (int)reference[0] : (int)reference["P"];
        int o = pair ? (int)reference[1] : (int)reference["O"];
        var result = Parameter(p);
        var option = ById(Root["Parameters"], "ParameterId", p)["Options"].AsArray().FirstOrDefault(n => (int)n["OptionId"] == o);
        result["OptionId"] = o;
        foreach (var kv in option?.AsObject() ?? new JsonObject())
            result[kv.Key] = kv.Value?.DeepClone();
        if (!pair)
            foreach (var kv in reference.AsObject().Where(kv => kv.Key != "P" && kv.Key != "O"))
                result[kv.Key] = kv.Value?.DeepClone();
        return result;
    }

    public JsonArray Options(JsonNode node, string name) => new(List(node, name).Select(r => (JsonNode)Option(r)).ToArray());

    public JsonObject EquipmentDto(JsonObject e)
    {
        var component = ById(Root["Components"], "Id", (int)e["ComponentId"]);
        var category = ById(Root["Categories"], "Id", (int)component["CategoryId"]);
        return new JsonObject
        {
            ["Id"] = (int)e["Id"], ["Name"] = (string)e["Name"], ["Description"] = (string)e["Description"],
            ["CategoryId"] = (int)category["Id"], ["CategoryName"] = (string)category["Name"], ["CategoryPriority"] = (int)category["Priority"],
            ["ComponentId"] = (int)component["Id"], ["ComponentName"] = (string)component["Name"],
            ["ComponentDescription"] = (string)component["Description"],
            ["ComponentTypeName"] = (string)ById(Root["ComponentTypes"], "Id", (int)e["ComponentTypeId"])["Name"],
            ["IfcClassName"] = (string)e["IfcClassName"], ["IfcTypeName"] = (string)e["IfcTypeName"],
            ["ImageId"] = List(e, "ImageIds").Select(i => (int)i).FirstOrDefault(),
        };
    }

    public JsonObject Engine(int id)
    {
        var engine = ById(Root["Engines"], "Id", id);
        return new JsonObject
        {
            ["Id"] = id, ["Name"] = (string)engine["Name"], ["Description"] = (string)engine["Description"],
            ["ParameterOptions"] = Options(engine, "ParameterOptions"),
            ["EngineOrDriveRules"] = new JsonArray(List(engine, "Rules").Select(r => (JsonNode)new JsonObject
            {
                ["Id"] = (int)r["Id"],
                ["ParameterOptions"] = Options(r, "ParameterOptions"),
                ["EngineOrDriveRuleDiapasons"] = new JsonArray(List(r, "Ranges").Select(d => (JsonNode)new JsonObject
                {
                    ["ParameterId"] = (int)d[0], ["ParameterName"] = (string)Parameter((int)d[0])["ParameterName"],
                    ["MinRequiredValue"] = (int)d[1], ["MaxRequiredValue"] = (int)d[2],
                }).ToArray()),
                ["EngineOrDriveRuleRequirements"] = Options(r, "Requirements"),
            }).ToArray()),
        };
    }

    public JsonArray Symbols(JsonObject e) => new(List(e, "Symbols").Select(s => (JsonNode)new JsonObject
    {
        ["Id"] = (int)s["Id"], ["Name"] = (string)s["Name"],
        ["EngineOrDrive"] = s["Engine"] is JsonNode id ? Engine((int)id) : null,
        ["EquipmentParameterOptions"] = Options(s, "Options"),
        ["ConformingEquipmentParameterOptions"] = new JsonArray(List(s, "Conformities").Select(k => (JsonNode)new JsonObject
        {
            ["TargetParameterId"] = (int)k[0], ["TargetParameterOptionId"] = (int)k[1],
            ["ConformingParameterId"] = (int)k[2], ["ConformingParameterOptionId"] = (int)k[3],
        }).ToArray()),
    }).ToArray());

    public JsonObject Configuration(JsonObject e) => new()
    {
        ["Symbols"] = Symbols(e),
        ["EngineOrDrives"] = new JsonArray(List(e, "Engines").Select(id => (JsonNode)Engine((int)id)).ToArray()),
        ["EquipmentParameterOptions"] = Options(e, "Options"),
        ["ConformingEquipmentParameterOptions"] = new JsonArray(List(e, "Conformities").Select(k => (JsonNode)new JsonObject
        {
            ["EquipmentParameterId"] = (int)k[0], ["EquipmentParameterOptionId"] = (int)k[1],
            ["ConformingEquipmentParameterId"] = (int)k[2], ["ConformingEquipmentParameterOptionId"] = (int)k[3],
        }).ToArray()),
        ["DependentEquipmentParameters"] = new JsonArray(List(e, "Dependents").Select(d => (JsonNode)new JsonObject
        {
            ["ParameterId"] = (int)d[0], ["MainParameterId"] = (int)d[1], ["MainParameterOptionId"] = (int)d[2],
        }).ToArray()),
        ["EquipmentMarkItems"] = List(e, "MarkItems").DeepClone(),
    };

    public JsonArray EngineRules(JsonObject e) => new(List(e, "EngineRules").Select(r => (JsonNode)new JsonObject
    {
        ["Id"] = (int)r["Id"], ["RuleGroupId"] = (int)r["Group"],
        ["ConditionEquipmentOption"] = Option(r["If"]), ["ConditionEngineOption"] = Option(r["Engine"]),
        ["ResultEquipmentOption"] = Option(r["Then"]),
    }).ToArray());

    public JsonArray Families(JsonObject e) => new(List(e, "Families").Select(id =>
    {
        var f = ById(Root["Families"], "FileId", (int)id);
        return (JsonNode)new JsonObject
        {
            ["FileId"] = (int)f["FileId"], ["FileName"] = (string)f["FileName"], ["PluginType"] = (string)f["PluginType"],
            ["ParameterOptions"] = Options(f, "ParameterOptions"),
        };
    }).ToArray());

    /// <summary>The filter parameters of a component's models with the options they offer.</summary>
    public JsonArray ComponentParameters(int componentId)
    {
        var options = Equipments.Where(e => (int)e["ComponentId"] == componentId)
            .SelectMany(e => Options(e, "Options").Concat(List(e, "Symbols").SelectMany(s => Options(s, "Options"))))
            .Select(o => o.AsObject()).Where(o => (bool?)o["IsFilter"] == true);
        return new JsonArray(options.GroupBy(o => (int)o["ParameterId"]).Select(g => (JsonNode)new JsonObject
        {
            ["Parameter"] = Parameter(g.Key),
            ["Options"] = new JsonArray(g.Where(o => o["OptionName"] != null).DistinctBy(o => (int)o["OptionId"])
                .Select(o => (JsonNode)new JsonObject { ["Id"] = (int)o["OptionId"], ["Name"] = (string)o["OptionName"] }).ToArray()),
        }).ToArray());
    }

    /// <summary>The parameters the add-in fills itself (mark, description, component...), with their relation.</summary>
    public JsonArray RelationParameters() => new(List(Root, "Relations").Select(r =>
    {
        var p = Parameter((int)r[0]);
        p["Relation"] = (int)r[1];
        return (JsonNode)p;
    }).ToArray());

    private static string FullName(JsonNode p) =>
        (bool?)p["UseClassificator"] == true && p["Classificator"] != null ? $"{p["Classificator"]}_{p["ParameterName"]}" : (string)p["ParameterName"];

    /// <summary>The catalogue's parameters whose name (plain or with its classificator) is among the names.</summary>
    public JsonArray CheckParameters(IEnumerable<string> names) => new(List(Root, "Parameters")
        .Where(p => names.Contains((string)p["ParameterName"]) || names.Contains(FullName(p)))
        .Select(p => (JsonNode)Parameter((int)p["ParameterId"])).ToArray());

    /// <summary>The parameter mapping file: every shared catalogue parameter, not yet mapped.</summary>
    public JsonArray Mappings() => new(List(Root, "Parameters").Where(p => p["FOPGuid"] != null).Select(p => (JsonNode)new JsonObject
    {
        ["SourceParameterFopGuid"] = (string)p["FOPGuid"], ["SourceParameterName"] = (string)p["ParameterName"],
        ["SourceParameterClassificator"] = (string)p["Classificator"], ["TargetFopParameterGuid"] = null, ["TargetFopParameterName"] = null,
    }).ToArray());

    private static readonly Dictionary<string, string> FopDataTypes = new()
    {
        ["String.Text"] = "TEXT", ["Length"] = "LENGTH", ["ElectricalPower"] = "ELECTRICAL_POWER",
    };

    /// <summary>Revit's shared-parameter text file with every catalogue parameter that has a FOP GUID.</summary>
    public string FopText()
    {
        var sb = new StringBuilder("# This is a Revit shared parameter file.\r\n# Do not edit manually.\r\n");
        sb.Append("*META\tVERSION\tMINVERSION\r\nMETA\t2\t1\r\n*GROUP\tID\tNAME\r\nGROUP\t1\tSymerel\r\n");
        sb.Append("*PARAM\tGUID\tNAME\tDATATYPE\tDATACATEGORY\tGROUP\tVISIBLE\tDESCRIPTION\tUSERMODIFIABLE\tHIDEINPROPERTIES\r\n");
        foreach (var p in List(Root, "Parameters").Where(p => p["FOPGuid"] != null))
            sb.Append($"PARAM\t{p["FOPGuid"]}\t{FullName(p)}\t{FopDataTypes.GetValueOrDefault((string)p["SpecTypeId"], "TEXT")}\t\t1\t1\t\t1\t0\r\n");
        return sb.ToString();
    }

    /// <summary>A family file: the family's entry, kept in the Revit stand-in's format (JSON, see its FamilyFile.cs).</summary>
    public JsonNode FamilyFile(int fileId) => ById(Root["Families"], "FileId", fileId)?["File"];

    public string UserManualText()
    {
        var sb = new StringBuilder("Руководство пользователя\n\nКаталог оборудования:\n");
        foreach (var category in List(Root, "Categories"))
        {
            sb.Append($"{category["Name"]}\n");
            foreach (var component in List(Root, "Components").Where(k => (int)k["CategoryId"] == (int)category["Id"]))
                sb.Append($"  {component["Name"]}: {component["Description"]}\n");
        }
        return sb.ToString();
    }

    public static bool TryNumber(JsonNode option, out double value) =>
        double.TryParse(((string)option?["OptionName"])?.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out value);
}
