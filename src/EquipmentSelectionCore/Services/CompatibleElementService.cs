/*
 * Decides which symbols, engines and families suit the options selected in the filters, and
 * whether an engine's rules hold for a resolved configuration. Only options of visible filters
 * with a selection take part, and Fits tests each symbol against both the equipment and the engine
 * selections. Engine ids are found from the engine options and then narrowed to the engines
 * carried by the still-compatible symbols. Rule checks go through CheckRule, which FilterService
 * also calls to drop contradicted rules. The class keeps no state, so calls can come in any order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RevitPluginCore.Interfaces;
using RevitPluginCore.Models;
using RevitPluginCore.Models.Common;
using RevitPluginCore.Models.Dto;
using RevitPluginCore.Models.Filters;

namespace EquipmentSelectionCore.Services
{
    /// <summary>
    /// Совместимость символов, двигателей и семейств с выбранными опциями фильтров
    /// </summary>
    internal class CompatibleElementService : ICompatibleElementService
    {
        public (HashSet<int> compatibleSymbolIds, HashSet<int> compatibleEngineIds) GetCompatibleSymbolAndEngineIds(
            List<SymbolDto> symbols,
            List<EngineOrDriveDto> allEngines,
            IEnumerable<FilterParameter> filterEquipmentParameters,
            IEnumerable<FilterParameter> filterEngineParameters)
        {
            // A symbol is compatible when Fits accepts it against both filter lists.
            var symbolIds = new HashSet<int>(symbols
                .Where(s => Fits(s, filterEquipmentParameters, filterEngineParameters))
                .Select(s => s.Id));
            // This first pass looks only at engine options, so it can still hold engines of
            // symbols that were filtered out.
            var engineIds = GetCompatibleEngineIds(allEngines, filterEngineParameters);

            // Engines carried by symbols follow the symbols that are still compatible.
            if (symbols.Any(s => s.EngineOrDrive != null))
                engineIds.IntersectWith(symbols
                    .Where(s => s.EngineOrDrive != null && symbolIds.Contains(s.Id))
                    .Select(s => s.EngineOrDrive.Id));

            // Example: engines {10, 20, 30}, symbol 1 carries engine 10 and fits, symbol 2 carries
            // engine 20 and does not, which gives engine ids {10}. Engine 30, carried by no
            // symbol, is also dropped whenever any symbol carries an engine.
            return (symbolIds, engineIds);
        }

        public SymbolDto GetSingleCompatibleSymbol(
            List<SymbolDto> symbols,
            IEnumerable<FilterParameter> filterEquipmentParameters,
            IEnumerable<FilterParameter> filterEngineParameters)
        {
            // The whole list is filtered so that a count can tell one match from several.
            var fit = symbols.Where(s => Fits(s, filterEquipmentParameters, filterEngineParameters)).ToList();
            // Null when no symbol fits and also when more than one does.
            return fit.Count == 1 ? fit[0] : null;
        }

        /// <summary>
        /// A null family list gives null. An empty PluginType matches any client, and the
        /// comparison ignores case. A family with no parameter options passes. Example: a family
        /// drawn for options 5 and 6 of parameter 3 is dropped when parameter 3 resolves to option
        /// 7, and kept when parameter 3 is not resolved at all.
        /// </summary>
        public List<FamilyDto> GetCompatibleFamilies(
            string pluginType,
            List<ResolvedParameter> resolvedParameters,
            List<FamilyDto> families,
            EquipmentDto equipment)
        {
            // A family names the client it is made for and the options it is drawn for. A parameter
            // of the family that the configuration resolves must take one of those options.
            return families?
                .Where(f => string.IsNullOrEmpty(f.PluginType) || string.Equals(f.PluginType, pluginType, StringComparison.OrdinalIgnoreCase))
                .Where(f => f.ParameterOptions.GroupBy(o => o.ParameterId).All(g =>
                    !resolvedParameters.Any(p => p.ParameterId == g.Key) ||
                    resolvedParameters.Any(p => p.ParameterId == g.Key && g.Any(o => o.OptionId == p.OptionId))))
                .ToList();
        }

        public HashSet<int> GetCompatibleEngineIds(
            List<EngineOrDriveDto> engineOrDrives,
            IEnumerable<FilterParameter> filterEngineParameters)
        {
            // The selection is materialised once so it is not rebuilt for each engine.
            var selected = Selected(filterEngineParameters).ToList();
            // An engine is kept only if every selected engine option lists it. With nothing
            // selected, every engine is kept.
            return new HashSet<int>(engineOrDrives
                .Where(e => selected.All(o => o.SourceEngineIds.Contains(e.Id)))
                .Select(e => e.Id));
        }

        public EngineValidationResult EngineSatisfiesRules(List<ResolvedParameter> resolvedEquipment, EngineOrDriveDto engine)
        {
            // An engine without rules has nothing to check against.
            if (engine.EngineOrDriveRules == null || !engine.EngineOrDriveRules.Any())
                return new EngineValidationResult { Status = EngineValidationStatus.Valid };

            // Status starts as Invalid and changes only if a rule lacks data, so an engine whose
            // rules all contradict the configuration stays Invalid.
            var result = new EngineValidationResult { Status = EngineValidationStatus.Invalid };
            foreach (var rule in engine.EngineOrDriveRules)
            {
                // Fresh lists for each rule keep one rule's messages and missing ids apart from
                // the next rule's.
                var messages = new List<string>();
                var missing = new List<int>();
                var status = CheckRule(rule, resolvedEquipment, messages, missing);

                // The first rule met in full is the matched one.
                if (status == EngineValidationStatus.Valid)
                    return new EngineValidationResult { Status = status, MatchedRule = rule };

                // Missing data outranks a contradiction. Once any rule lacks data, the status
                // stays InsufficientData even if later rules are Invalid.
                if (status == EngineValidationStatus.InsufficientData)
                {
                    result.Status = status;
                    // Except also removes duplicates, so each missing parameter id appears once
                    // across all the rules.
                    result.MissingParameterIds.AddRange(missing.Except(result.MissingParameterIds).ToList());
                }
                else
                    result.Messages.AddRange(messages.Select(m => $"{engine.Name}: {m}"));
            }
            // Reached only when no rule was met in full. Messages come only from Invalid rules and
            // carry the engine name as a prefix.
            return result;
        }

        /// <summary>
        /// Checks one engine rule: its requirements must be selected, its options must not be
        /// contradicted and its ranges must hold. A requirement or range whose parameter has no
        /// value yet is reported as missing.
        /// </summary>
        internal static EngineValidationStatus CheckRule(EngineOrDriveRuleDto rule, List<ResolvedParameter> resolved, List<string> messages, List<int> missing)
        {
            // A required group whose parameter is unresolved marks that parameter missing. An
            // optional group in the same state is skipped. A resolved parameter passes if any of
            // its resolved entries carries one of the group's options.
            void CheckOptions(IEnumerable<ParameterOptionDto> options, bool required)
            {
                foreach (var group in (options ?? Enumerable.Empty<ParameterOptionDto>()).GroupBy(o => o.ParameterId))
                {
                    var present = resolved.Where(p => p.ParameterId == group.Key).ToList();
                    if (!present.Any())
                    {
                        if (required) missing.Add(group.Key);
                    }
                    else if (!present.Any(p => group.Any(o => o.OptionId == p.OptionId)))
                        messages.Add($"«{group.First().ParameterName}» должен быть: {string.Join(" / ", group.Select(o => o.OptionName))}");
                }
            }

            // Requirements must be present, so an unresolved one counts as missing.
            CheckOptions(rule.EngineOrDriveRuleRequirements, true);
            // Plain rule options only forbid other values and never report missing data.
            CheckOptions(rule.ParameterOptions, false);

            foreach (var range in rule.EngineOrDriveRuleDiapasons ?? Enumerable.Empty<EngineOrDriveRuleDiapasonDto>())
            {
                // The value comes from the first entry of that parameter that has typed numeric
                // input or an option name that parses as an integer. For example, an option name
                // of "400" gives 400.
                var value = resolved.Where(p => p.ParameterId == range.ParameterId)
                    .Select(p => p.UserInputNumeric ?? (int.TryParse(p.OptionName, out var v) ? v : (int?)null))
                    .FirstOrDefault(v => v.HasValue);
                // The bounds are inclusive. Example: with a range of 100–500, a value of 500
                // passes and 600 adds a message.
                if (value == null)
                    missing.Add(range.ParameterId);
                else if (value < range.MinRequiredValue || value > range.MaxRequiredValue)
                    messages.Add($"«{range.ParameterName}» {value} вне диапазона {range.MinRequiredValue}–{range.MaxRequiredValue}");
            }

            // Any message makes the rule Invalid, even when data is also missing. Missing data
            // alone gives InsufficientData.
            return messages.Any() ? EngineValidationStatus.Invalid
                : missing.Any() ? EngineValidationStatus.InsufficientData
                : EngineValidationStatus.Valid;
        }

        /// <summary>
        /// A symbol fits when it offers every selected equipment option that is tied to symbols and
        /// its engine, if it has one, offers every selected engine option.
        /// </summary>
        private static bool Fits(SymbolDto symbol, IEnumerable<FilterParameter> equipmentFilters, IEnumerable<FilterParameter> engineFilters)
        {
            // An equipment option tied to no symbol never excludes a symbol. A symbol without an
            // engine passes every engine option.
            return Selected(equipmentFilters).All(o => o.SourceSymbolIds.Count == 0 || o.SourceSymbolIds.Contains(symbol.Id))
                && Selected(engineFilters).All(o => symbol.EngineOrDrive == null || o.SourceEngineIds.Contains(symbol.EngineOrDrive.Id));
        }

        private static IEnumerable<FilterOption> Selected(IEnumerable<FilterParameter> filters)
        {
            // Hidden filters and filters with no selection are ignored, even if they still hold a
            // stale selection from earlier.
            return filters.Where(f => f.IsVisible && f.SelectedOption != null).Select(f => f.SelectedOption);
        }
    }
}
