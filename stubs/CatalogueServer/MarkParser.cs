// Stand-in for the maker's catalogue server: parses a mark back into a model's options (the reverse of how the add-in builds it).
using System.Text.Json.Nodes;

namespace CatalogueServer;

/// <summary>
/// The add-in builds a mark from the mark items in position order, each Prefix + value + Suffix.
/// Here each item's value is matched against the option names (or aliases) the model offers for
/// its parameter, or a number for a typed-in parameter; then the symbol and the engine or drive
/// that fit the options are picked, and the answer is a MarkVerifyResult.
/// </summary>
internal class MarkParser(Catalogue catalogue)
{
    private string _mark;
    private List<JsonObject> _items;
    private List<JsonObject>[] _candidates;
    private JsonObject[] _chosen;
    private (int Item, int At) _failure = (0, 0);

    public JsonObject Parse(int equipmentId, string mark)
    {
        _mark = mark ?? string.Empty;
        var result = new JsonObject { ["OriginalMark"] = _mark, ["EquipmentId"] = equipmentId, ["IsValid"] = false };
        var e = catalogue.Equipment(equipmentId);
        if (e == null)
            return Fail(result, $"Оборудование {equipmentId} не найдено.", "");

        var config = catalogue.Configuration(e);
        var symbols = Objects(config["Symbols"]);
        var engines = symbols.Where(s => s["EngineOrDrive"] != null).Select(s => s["EngineOrDrive"].AsObject())
            .Concat(Objects(config["EngineOrDrives"])).DistinctBy(x => (int)x["Id"]).ToList();
        var equipmentOptions = Objects(config["EquipmentParameterOptions"])
            .Concat(symbols.SelectMany(s => Objects(s["EquipmentParameterOptions"]))).ToList();
        var equipmentParameterIds = equipmentOptions.Select(o => (int)o["ParameterId"]).ToHashSet();
        var allOptions = equipmentOptions.Concat(engines.SelectMany(x => Objects(x["ParameterOptions"])));

        _items = Objects(config["EquipmentMarkItems"]).OrderBy(m => (int)m["Position"]).ToList();
        // As the add-in does: the item's filter parameter by id, else its parameter by name.
        _candidates = _items.Select(m => allOptions
            .Where(o => m["ParameterForFilterId"] is JsonNode id ? (int)o["ParameterId"] == (int)id
                : string.Equals((string)o["ParameterName"], (string)m["ParameterName"], StringComparison.OrdinalIgnoreCase))
            .DistinctBy(o => (int)o["OptionId"]).ToList()).ToArray();
        _chosen = new JsonObject[_items.Count];

        if (!Match(0, 0))
        {
            var item = _items.ElementAtOrDefault(_failure.Item);
            return Fail(result, "Маркировка не соответствует оборудованию.",
                $"Позиция {_failure.Item + 1} ({item?["ParameterName"] ?? "текст"}): не распознано «{_mark[_failure.At..]}»");
        }

        var chosen = _chosen.Where(o => o != null).ToList();
        var chosenEquipment = chosen.Where(o => equipmentParameterIds.Contains((int)o["ParameterId"])).ToList();
        var chosenEngine = chosen.Except(chosenEquipment).ToList();

        var symbol = symbols.FirstOrDefault(s => Fits(Objects(s["EquipmentParameterOptions"]), chosenEquipment));
        if (symbols.Any() && symbol == null)
            return Fail(result, "Типоисполнение не найдено.", string.Join(", ", chosenEquipment.Select(Text)));

        var resolved = Resolve(config, symbol, chosenEquipment);

        var engineCandidates = symbol?["EngineOrDrive"] is JsonObject own ? [own] : Objects(config["EngineOrDrives"]);
        var fitting = engineCandidates.Where(x => Fits(Objects(x["ParameterOptions"]), chosenEngine)).ToList();
        var engine = fitting.FirstOrDefault(x => MatchedRule(x, resolved, out _));
        if (engineCandidates.Any() && engine == null)
            return Fail(result, "Двигатель/привод не подходит к выбранной конфигурации.",
                fitting.Any() ? string.Join("; ", fitting.Select(x => $"{x["Name"]}: {RuleIssues(x, resolved)}"))
                    : $"нет двигателя/привода с {string.Join(", ", chosenEngine.Select(Text))}");

        if (engine != null)
        {
            MatchedRule(engine, resolved, out var rule);
            var engineOptionIds = Objects(engine["ParameterOptions"]).Select(o => (int)o["OptionId"]).ToHashSet();
            foreach (var r in Objects(catalogue.EngineRules(e)))
                if (resolved.Any(o => (int)o["OptionId"] == (int)r["ConditionEquipmentOption"]["OptionId"])
                    && engineOptionIds.Contains((int)r["ConditionEngineOption"]["OptionId"]))
                    Put(resolved, r["ResultEquipmentOption"].AsObject());
            foreach (var o in Objects(rule?["ParameterOptions"]))
                Put(resolved, o);
        }

        var engineParameters = Objects(engine?["ParameterOptions"]);
        result["IsValid"] = true;
        result["Equipment"] = catalogue.EquipmentDto(e);
        result["MarkParameters"] = Array(chosen);
        result["EquipmentParameters"] = Array(resolved);
        result["EngineParameters"] = Array(engineParameters);
        result["SelectedSymbol"] = symbol?.DeepClone();
        result["SelectedEngine"] = engine?.DeepClone();
        result["EquipmentParametersCount"] = resolved.Count;
        result["EngineParametersCount"] = engineParameters.Count;
        result["TotalParametersCount"] = resolved.Count + engineParameters.Count;
        result["HasSymbol"] = symbol != null;
        result["HasEngine"] = engine != null;
        return result;
    }

    /// <summary>Matches item i at position at, trying each option the item's parameter offers (backtracking).</summary>
    private bool Match(int i, int at)
    {
        if (i == _items.Count)
            return at == _mark.Length || Failed(i - 1, at);
        var item = _items[i];
        string prefix = (string)item["Prefix"] ?? "", suffix = (string)item["Suffix"] ?? "";
        if (!At(at, prefix))
            return Failed(i, at);
        at += prefix.Length;

        var values = new List<(string Text, JsonObject Option)>();
        foreach (var o in _candidates[i])
        {
            if ((bool?)o["IsUserEntering"] == true)
            {
                int end = at;
                while (end < _mark.Length && (char.IsDigit(_mark[end]) || _mark[end] is '.' or ','))
                    end++;
                for (; end > at; end--)
                    values.Add((_mark[at..end], Typed(o, _mark[at..end])));
            }
            foreach (var text in new[] { (string)o["OptionName"], (string)o["OptionAlias"] }.Where(t => !string.IsNullOrEmpty(t)))
                values.Add((text, o));
        }
        if (_candidates[i].Count == 0)
            values.Add(("", null));

        foreach (var (text, option) in values.OrderByDescending(v => v.Text.Length))
        {
            if (!At(at, text))
                continue;
            int next = at + text.Length;
            if (!At(next, suffix))
                continue;
            _chosen[i] = option;
            if (Match(i + 1, next + suffix.Length))
                return true;
        }
        _chosen[i] = null;
        return Failed(i, at);
    }

    private bool At(int at, string text) => _mark.AsSpan(at).StartsWith(text, StringComparison.Ordinal);

    private bool Failed(int item, int at)
    {
        if (at >= _failure.At)
            _failure = (Math.Max(item, 0), at);
        return false;
    }

    /// <summary>A typed-in value: the option with the number as its name.</summary>
    private static JsonObject Typed(JsonObject option, string value)
    {
        var typed = option.DeepClone().AsObject();
        typed["OptionName"] = value.Replace(',', '.');
        typed["IsUserEntering"] = false;
        return typed;
    }

    /// <summary>Every chosen option whose parameter the list offers is among the list's options.</summary>
    private static bool Fits(List<JsonObject> offered, List<JsonObject> chosen) => chosen
        .Where(c => offered.Any(o => (int)o["ParameterId"] == (int)c["ParameterId"]))
        .All(c => offered.Any(o => (int)o["OptionId"] == (int)c["OptionId"]));

    /// <summary>
    /// The model's options for the mark: the chosen ones, the symbol's and the model's single options
    /// outside the filters, then the conformities they imply.
    /// </summary>
    private static List<JsonObject> Resolve(JsonObject config, JsonObject symbol, List<JsonObject> chosen)
    {
        var resolved = chosen.Select(o => o.DeepClone().AsObject()).ToList();
        var single = Objects(symbol?["EquipmentParameterOptions"]).Concat(Objects(config["EquipmentParameterOptions"]))
            .Where(o => (bool?)o["IsFilter"] != true).GroupBy(o => (int)o["ParameterId"]).Where(g => g.Count() == 1);
        foreach (var g in single)
            if (!resolved.Any(o => (int)o["ParameterId"] == g.Key))
                resolved.Add(g.First().DeepClone().AsObject());

        var conformities = Objects(symbol?["ConformingEquipmentParameterOptions"])
            .Select(k => ((int)k["TargetParameterOptionId"], (int)k["ConformingParameterId"], (int)k["ConformingParameterOptionId"]))
            .Concat(Objects(config["ConformingEquipmentParameterOptions"]).Select(k =>
                ((int)k["EquipmentParameterOptionId"], (int)k["ConformingEquipmentParameterId"], (int)k["ConformingEquipmentParameterOptionId"])))
            .ToList();
        var all = Objects(config["EquipmentParameterOptions"]).Concat(Objects(symbol?["EquipmentParameterOptions"])).ToList();
        bool added;
        do
        {
            added = false;
            foreach (var (target, parameterId, optionId) in conformities)
                if (resolved.Any(o => (int)o["OptionId"] == target) && !resolved.Any(o => (int)o["ParameterId"] == parameterId)
                    && all.FirstOrDefault(o => (int)o["OptionId"] == optionId && (int)o["ParameterId"] == parameterId) is { } option)
                {
                    resolved.Add(option.DeepClone().AsObject());
                    added = true;
                }
        } while (added);
        return resolved;
    }

    /// <summary>An engine fits when it has no rules or one rule whose ranges and requirements the options meet.</summary>
    private static bool MatchedRule(JsonObject engine, List<JsonObject> resolved, out JsonObject rule)
    {
        var rules = Objects(engine["EngineOrDriveRules"]);
        rule = rules.FirstOrDefault(r => RuleIssue(r, resolved) == null);
        return rules.Count == 0 || rule != null;
    }

    private static string RuleIssues(JsonObject engine, List<JsonObject> resolved) =>
        string.Join(", ", Objects(engine["EngineOrDriveRules"]).Select(r => RuleIssue(r, resolved)));

    private static string RuleIssue(JsonObject rule, List<JsonObject> resolved)
    {
        foreach (var d in Objects(rule["EngineOrDriveRuleDiapasons"]))
        {
            var option = resolved.FirstOrDefault(o => (int)o["ParameterId"] == (int)d["ParameterId"]);
            if (!Catalogue.TryNumber(option, out double value) || value < (int)d["MinRequiredValue"] || value > (int)d["MaxRequiredValue"])
                return $"{d["ParameterName"]} должен быть от {d["MinRequiredValue"]} до {d["MaxRequiredValue"]}";
        }
        foreach (var required in Objects(rule["EngineOrDriveRuleRequirements"]))
            if (!resolved.Any(o => (int)o["OptionId"] == (int)required["OptionId"]))
                return $"требуется {Text(required)}";
        return null;
    }

    private static void Put(List<JsonObject> resolved, JsonObject option)
    {
        resolved.RemoveAll(o => (int)o["ParameterId"] == (int)option["ParameterId"]);
        resolved.Add(option.DeepClone().AsObject());
    }

    private static string Text(JsonObject o) => $"{o["ParameterName"]} = {o["OptionName"]}";

    private static List<JsonObject> Objects(JsonNode node) => (node as JsonArray)?.Select(n => n.AsObject()).ToList() ?? [];

    private static JsonArray Array(IEnumerable<JsonObject> items) => new(items.Select(o => (JsonNode)o.DeepClone()).ToArray());

    private static JsonObject Fail(JsonObject result, string error, string issues)
    {
        result["Error"] = error;
        result["Issues"] = issues;
        return result;
    }
}
