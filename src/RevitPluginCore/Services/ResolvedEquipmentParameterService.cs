/*
 * Turns the user's filter choices for a piece of equipment and its engine or drive into one flat
 * list of ResolvedParameter entries that describes a complete configuration.
 * BuildCompleteConfiguration runs the process: it resolves both filter lists, indexes the entries
 * the user did not type by parameter id, option id and engine ownership, and then grows the list
 * with single-option parameters, conformity chains, engine characteristics and engine rules. Each
 * step changes the same list and index in turn, so later steps see what earlier ones added. Every
 * entry created here forwards its IsIncludedInDescriptionChanged event to one callback, which must
 * be set before any such event fires. The engine rule step also writes back to the FilterParameter
 * objects, changing their selected option and disabling competing options.
 */
using RevitPluginCore.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using RevitPluginCore.Models;
using RevitPluginCore.Models.Common;
using RevitPluginCore.Models.Dto;
using RevitPluginCore.Models.Filters;

namespace RevitPluginCore.Services
{
    internal class ResolvedEquipmentParameterService : IResolvedEquipmentParameterService
    {
        /// <summary>
        /// Lambdas subscribed below read this field when the event fires, not when they are
        /// attached, so a callback set later also reaches parameters created earlier; if it is
        /// still null at that moment, Invoke throws NullReferenceException.
        /// </summary>
        private Action<int, bool> includedInDescriptionChanged;
        public void SetIncludedInDescriptionChangedAction(Action<int, bool> callBack)
        {
            // Only one receiver is kept; a new call replaces the previous callback for every
            // parameter, old and new.
            includedInDescriptionChanged = callBack;
        }

        /// <summary>
        /// Only visible filter parameters are considered, and each yields at most one entry,
        /// depending on which of three cases it matches. Parameters matching none are dropped, such
        /// as one whose selected option is disabled or one whose typed input is empty. A null
        /// source gives an empty list.
        /// </summary>
        public List<ResolvedParameter> GetResolvedEquipmentParameters(IEnumerable<FilterParameter> source)
        {
            var resolvedParameters = new List<ResolvedParameter>();

            if (source != null)
            {
                foreach (var item in source.Where(p => p.IsVisible))
                {
                    // Case one: an enabled option chosen from the list; the entry is built from
                    // that option and copies the filter's flags and priority.
                    if (item.SelectedOption != null && !item.IsUserEntering && item.SelectedOption.IsEnabled)
                    {
                        var resolved = new ResolvedParameter(item.SelectedOption)
                        {
                            IsUserEntering = item.IsUserEntering,
                            IsEmpty = item.IsEmpty,
                            IsEngineOwner = item.IsEngineOwner,
                            IsPriority = item.IsPriority,
                            Priority = item.Priority
                        };

                        resolved.IsIncludedInDescriptionChanged += (p, o) => includedInDescriptionChanged.Invoke(p, o);
                        resolvedParameters.Add(resolved);
                    }
                    else if (item.IsUserEntering && item.SelectedOption == null && !string.IsNullOrEmpty(item.UserInput))
                    {
                        // Case two: the user typed a value instead of choosing one. The entry is
                        // built from the parameter itself, and the typed text becomes both the raw
                        // input and the option name shown.
                        var resolved = new ResolvedParameter(item.EquipmentSourceParameter)
                        {
                            IsUserEntering = item.IsUserEntering,
                            IsEmpty = item.IsEmpty,
                            IsEngineOwner = item.IsEngineOwner,
                            IsPriority = item.IsPriority,
                            Priority = item.Priority,
                            UserInputRaw = item.UserInput,
                            OptionName = item.UserInput,
                        };

                        // При необходимости пробуем распарсить в число, заранее + валидацию
                        if (!string.IsNullOrWhiteSpace(item.UserInput) && int.TryParse(item.UserInput, out var num))
                        {
                            // The numeric form is set only when the whole text parses as an int.
                            // For example, "12" gives 12, while "1.5" or "12 mm" leave it unset;
                            // the text stays in UserInputRaw either way.
                            resolved.UserInputNumeric = num;
                        }

                        resolved.IsIncludedInDescriptionChanged += (p, o) => includedInDescriptionChanged.Invoke(p, o);
                        resolvedParameters.Add(resolved);
                    }
                    else if (!item.IsUserEntering && item.IsEmpty && item.SelectedOption == null && !string.IsNullOrEmpty(item.UserInput))
                    {
                        // Case three: a parameter the user does not type into, flagged as empty,
                        // that still carries text. That text becomes the option name, but unlike
                        // case two no raw input or number is stored.
                        var resolved = new ResolvedParameter(item.EquipmentSourceParameter)
                        {
                            IsUserEntering = item.IsUserEntering,
                            IsEmpty = item.IsEmpty,
                            IsEngineOwner = item.IsEngineOwner,
                            IsPriority = item.IsPriority,
                            Priority = item.Priority,
                            OptionName = item.UserInput,
                        };

                        resolved.IsIncludedInDescriptionChanged += (p, o) => includedInDescriptionChanged.Invoke(p, o);
                        resolvedParameters.Add(resolved);
                    }
                }
            }
            return resolvedParameters;
        }


        public List<ResolvedParameter> BuildCompleteConfiguration(
            IEnumerable<FilterParameter> filterEquipmentParameters,
            IEnumerable<FilterParameter> filterEngineParameters,
            IEnumerable<EquipmentParameterOptionConformityDto> conformingParameters,
            IEnumerable<EquipmentParameterOptionDto> equipmentParameterOptions,
            IEnumerable<EquipmentEngineOrDriveParametersRuleDto> rules,
            SymbolDto? selectedSymbol,
            EngineOrDriveDto? singleEngine,
            EquipmentDataDto equipmentData,
            ICompatibleElementService compatibleService)
        {
            var resultList = GetResolvedEquipmentParameters(filterEquipmentParameters);
            var resultListEngine = GetResolvedEquipmentParameters(filterEngineParameters);

            // Engine entries come first in the combined list, followed by equipment entries.
            var completeList = new List<ResolvedParameter>(resultListEngine);
            completeList.AddRange(resultList);

            // Typed entries are left out of the index, so they never count as selected in the
            // single-option and conformity steps. ToDictionary throws ArgumentException if two
            // indexed entries share the same parameter id, option id and owner flag.
            var selectedDict = completeList
                .Where(p => !p.IsUserEntering)
                .ToDictionary(p => (p.ParameterId, p.OptionId, p.IsEngineOwner), p => p);

            if (selectedSymbol != null)
            {
                // Symbol data is applied before general equipment data, so a symbol's single
                // options and conformities are already in the index when the general conformities
                // run, and they can trigger them.
                AddSingleOptionNonFilterParameters(completeList, selectedDict, selectedSymbol.EquipmentParameterOptions);
                ApplyConformities(equipmentData, completeList, selectedDict, selectedSymbol.ConformingEquipmentParameterOptions);
            }


            // General conformities run before general single options, so a single option added on
            // the next line is not used as a conformity target in this call.
            ApplyConformities(equipmentData, completeList, selectedDict, conformingParameters);
            AddSingleOptionNonFilterParameters(completeList, selectedDict, equipmentParameterOptions);

            // Добавляем параметры характеристик двигателя/привода
            if (singleEngine != null)
            {
                // Engine handling runs last because its rule check and its rules look at the whole
                // list built so far.
                AddAllEngineParameters(completeList, selectedDict, singleEngine,
                                     rules, compatibleService, filterEquipmentParameters);
            }

            return completeList;
        }

        /// <summary>
        /// Adds parameters that are not filters and have exactly one possible option, since there
        /// is nothing to choose. For example, if parameter 7 has only option 70, it is added under
        /// key (7, 70, false); parameter 8 with options 80 and 81 is left out. A parameter is
        /// skipped when the index already holds any of its options, whatever the owner flag.
        /// </summary>
        private void AddSingleOptionNonFilterParameters(
            List<ResolvedParameter> targetList,
            Dictionary<(int paramId, int optionId, bool owner), ResolvedParameter> selectedDict,
            IEnumerable<ParameterOptionDto> sourceOptions)
        {
            var grouped = sourceOptions
                .Where(p => !p.IsFilter)
                .GroupBy(p => p.ParameterId)
                .ToDictionary(g => g.Key, g => g.ToList());

            foreach (var kvp in grouped)
            {
                var paramId = kvp.Key;
                var options = kvp.Value;

                if (selectedDict.Any(selected => selected.Key.paramId == paramId && options.Any(a => a.OptionId == selected.Key.optionId)))
                {
                    continue;
                }

                if (options.Count == 1)
                {
                    var option = options[0];
                    var resolved = new ResolvedParameter(option);
                    resolved.IsIncludedInDescriptionChanged += (p, o) => includedInDescriptionChanged.Invoke(p, o);
                    targetList.Add(resolved);
                    // Indexing the new entry lets later conformity passes use it as a target.
                    selectedDict[(option.ParameterId, option.OptionId, false)] = targetList.Last();
                }
            }
        }

        /// <summary>
        /// Same procedure with a two-part key that has no owner flag; the added entry is indexed
        /// under (parameter id, option id).
        /// </summary>
        private void AddSingleOptionNonFilterParameters(
            List<ResolvedParameter> targetList,
            Dictionary<(int paramId, int optionId), ResolvedParameter> selectedDict,
            IEnumerable<EquipmentParameterOptionDto> sourceOptions)
        {
            var grouped = sourceOptions
                .Where(p => !p.IsFilter)
                .GroupBy(p => p.ParameterId)
                .ToDictionary(g => g.Key, g => g.ToList());

            foreach (var kvp in grouped)
            {
                var paramId = kvp.Key;
                var options = kvp.Value;

                if (selectedDict.Any(selected => selected.Key.Item1 == paramId && options.Any(a => a.OptionId == selected.Key.Item2)))
                {
                    continue;
                }

                if (options.Count == 1)
                {
                    var option = options[0];
                    var resolved = new ResolvedParameter(option);
                    resolved.IsIncludedInDescriptionChanged += (p, o) => includedInDescriptionChanged.Invoke(p, o);
                    targetList.Add(resolved);
                    selectedDict[(option.ParameterId, option.OptionId)] = targetList.Last();
                }
            }
        }
        /// <summary>
        /// Follows conformity links: when a target option is selected and its conforming option is
        /// not, the conforming option is looked up and added. Keys always use owner false, so
        /// engine-owned entries never act as targets here.
        /// </summary>
        private void ApplyConformities(
            EquipmentDataDto equipmentData,
            List<ResolvedParameter> targetList,
            Dictionary<(int, int, bool), ResolvedParameter> selectedDict,
            IEnumerable<SymbolParameterOptionConformityDto> conformities)
        {
            bool added;
            // The pass repeats until it adds nothing, so chains resolve in whatever order they are
            // listed. For example, take links (2,20)->(3,30) and then (1,10)->(2,20), with (1,10)
            // selected: pass one adds (2,20), pass two adds (3,30), and pass three adds nothing
            // and stops. Each addition puts a new key in the index, and a key is added only when
            // it is absent, so the loop ends.
            do
            {
                added = false;
                foreach (var conformity in conformities)
                {
                    var tKey = (conformity.TargetParameterId, conformity.TargetParameterOptionId, false);
                    var cKey = (conformity.ConformingParameterId, conformity.ConformingParameterOptionId, false);

                    if (selectedDict.ContainsKey(tKey) && !selectedDict.ContainsKey(cKey))
                    {
                        var conformingOption = FindOptionById(equipmentData, conformity.ConformingParameterId, conformity.ConformingParameterOptionId);
                        // A conforming option that is not found in the equipment data is skipped
                        // without notice, and later passes skip it the same way.
                        if (conformingOption != null)
                        {
                            var resolved = new ResolvedParameter(conformingOption);
                            resolved.IsIncludedInDescriptionChanged += (p, o) => includedInDescriptionChanged.Invoke(p, o);
                            targetList.Add(resolved);
                            selectedDict[cKey] = resolved;
                            added = true;
                        }
                    }
                }
            } while (added);
        }

        /// <summary>
        /// Same loop as the symbol overload, but the link ids come from equipment-level conformity
        /// records.
        /// </summary>
        private void ApplyConformities(
            EquipmentDataDto equipmentData,
            List<ResolvedParameter> targetList,
            Dictionary<(int, int, bool), ResolvedParameter> selectedDict,
            IEnumerable<EquipmentParameterOptionConformityDto> conformities)
        {
            bool added;
            do
            {
                added = false;
                foreach (var conformity in conformities)
                {
                    var tKey = (conformity.EquipmentParameterId, conformity.EquipmentParameterOptionId, false);
                    var cKey = (conformity.ConformingEquipmentParameterId, conformity.ConformingEquipmentParameterOptionId, false);

                    if (selectedDict.ContainsKey(tKey) && !selectedDict.ContainsKey(cKey))
                    {
                        var conformingOption = FindOptionById(equipmentData, conformity.ConformingEquipmentParameterId, conformity.ConformingEquipmentParameterOptionId);
                        if (conformingOption != null)
                        {
                            var resolved = new ResolvedParameter(conformingOption);
                            resolved.IsIncludedInDescriptionChanged += (p, o) => includedInDescriptionChanged.Invoke(p, o);
                            targetList.Add(resolved);
                            selectedDict[cKey] = resolved;
                            added = true;
                        }
                    }
                }
            } while (added);
        }

        /// <summary>
        /// Runs three steps: it adds the options of the engine rule that the compatibility service
        /// reports as matching, adds each engine characteristic as an engine-owned entry, and then
        /// applies the equipment-engine rules. When the engine has no option list, the method
        /// returns at once, so no rule is applied and filter blocks from an earlier run remain.
        /// </summary>
        private void AddAllEngineParameters(
            List<ResolvedParameter> targetList,
            Dictionary<(int, int, bool), ResolvedParameter> selectedDict,
            EngineOrDriveDto engine,
            IEnumerable<EquipmentEngineOrDriveParametersRuleDto> rules,
            ICompatibleElementService compatibleService,
            IEnumerable<FilterParameter> filterEquipmentParameters)
        {
            if (engine?.ParameterOptions == null) return;

            // The check sees the list before the engine's own characteristics are appended below.
            var validationResult = compatibleService.EngineSatisfiesRules(targetList, engine);

            if (engine != null && validationResult.Status == EngineValidationStatus.Valid)
            {
                var newParams = validationResult.MatchedRule?.ParameterOptions;

                if (newParams != null)
                {
                    foreach (var parameterOption in newParams)
                    {
                        // Duplicates are found by parameter and option id alone. Entries added
                        // here are marked as not engine-owned and are not put in the index.
                        if (!targetList.Any(t => t.ParameterId == parameterOption.ParameterId
                                                && t.OptionId == parameterOption.OptionId))
                        {
                            var resolved = new ResolvedParameter(parameterOption)
                            {
                                IsEngineOwner = false
                            };
                            resolved.IsIncludedInDescriptionChanged += (p, o) => includedInDescriptionChanged.Invoke(p, o);
                            targetList.Add(resolved);
                        }
                    }
                }
            }

            // Основная логика — параметры:
            foreach (var engOpt in engine.ParameterOptions)
            {
                // Engine characteristics use owner true, so the same parameter and option can
                // appear once as equipment data and once as engine data.
                var key = (engOpt.ParameterId, engOpt.OptionId, true);

                if (selectedDict.ContainsKey(key))
                    continue;

                var resolved = new ResolvedParameter(engOpt)
                {
                    ClassificatorDisplayName = "Характеристики э.д./и.м.",
                    IsEngineOwner = true
                };
                resolved.IsIncludedInDescriptionChanged += (p, o) => includedInDescriptionChanged.Invoke(p, o);
                targetList.Add(resolved);

                // Indexing the key keeps a repeated engine option from being added twice within
                // this loop.
                selectedDict[key] = targetList.LastOrDefault();
            }

            // Rules run after the engine characteristics are in the list because each rule needs
            // its engine condition option to be present.
            ApplyEquipmentEngineParametersRules(targetList, rules, filterEquipmentParameters);
        }

        private void ApplyEquipmentEngineParametersRules(List<ResolvedParameter> targetList,
            IEnumerable<EquipmentEngineOrDriveParametersRuleDto> rules,
            IEnumerable<FilterParameter> filterEquipmentParameters)
        {
            // Blocks recorded by an earlier run are cleared on every option of every filter
            // parameter, so only the rules that apply now leave marks.
            foreach (var filterParameter in filterEquipmentParameters)
            {
                foreach (var blockedByEngineRules in filterParameter.Options.Select(a => a.BlockedByEngineRules))
                {
                    blockedByEngineRules.Clear();
                }
            }

            // A rule group applies only when every rule in it has both its equipment condition
            // option and its engine condition option present in the target list. The group is
            // checked whole first, so one failing rule leaves the user's choices and the filters
            // as they are and adds nothing.
            foreach (var ruleGroup in rules.GroupBy(a => a.RuleGroupId))
            {
                // Conditions are matched by option id alone, regardless of parameter id or owner
                // flag.
                if (!ruleGroup.All(rule => targetList.Any(a => a.OptionId == rule.ConditionEquipmentOption.OptionId)
                                           && targetList.Any(a => a.OptionId == rule.ConditionEngineOption.OptionId)))
                    continue;

                bool isAnyRule = false;
                List<ResolvedParameter> addedParameters = new List<ResolvedParameter>();
                foreach (var rule in ruleGroup)
                {

                    // This re-check sees the list as changed by earlier rules of the same group,
                    // since a result can remove an entry. If it fails, the loop stops, nothing
                    // gathered for the group is added, and any filter changes already made stay.
                    if (targetList.Any(a => a.OptionId == rule.ConditionEquipmentOption.OptionId)
                       && targetList.Any(a => a.OptionId == rule.ConditionEngineOption.OptionId))
                    {
                        // When the result option belongs to an equipment filter, the filter is
                        // forced to that option. The first entry already holding that parameter is
                        // removed, the option becomes selected, and every other option is disabled
                        // and tagged with the engine condition's parameter id.
                        if (filterEquipmentParameters.Any(a => a.Parameter.ParameterId == rule.ResultEquipmentOption.ParameterId && a.Options.Any(b => b.OptionId == rule.ResultEquipmentOption.OptionId)))
                        {
                            if (targetList.Any(a => a.ParameterId == rule.ResultEquipmentOption.ParameterId))
                                targetList.Remove(targetList.FirstOrDefault(a => a.ParameterId == rule.ResultEquipmentOption.ParameterId));

                            // These lookups repeat the predicate checked just above, so they find
                            // both a parameter and an option.
                            var filterOption = filterEquipmentParameters
                                .FirstOrDefault(a => a.Parameter.ParameterId == rule.ResultEquipmentOption.ParameterId && a.Options.Any(b => b.OptionId == rule.ResultEquipmentOption.OptionId))
                                .Options
                                .FirstOrDefault(a => a.OptionId == rule.ResultEquipmentOption.OptionId);
                            var parameter = filterEquipmentParameters.FirstOrDefault(a => a.Parameter.ParameterId == rule.ResultEquipmentOption.ParameterId && a.Options.Any(b => b.OptionId == rule.ResultEquipmentOption.OptionId));
                            // When the filter already holds the result option, neither the
                            // selection nor the other options are touched.
                            if (parameter.SelectedOption != filterOption)
                            {
                                parameter.SelectedOption = filterOption;
                                foreach (FilterOption option in parameter.Options)
                                {
                                    if (option.OptionId != filterOption.OptionId)
                                    {
                                        option.IsEnabled = false;
                                        option.BlockedByEngineRules.Add(rule.ConditionEngineOption.ParameterId);
                                    }
                                }
                            }
                        }

                        // A result entry is collected for every matching rule, whether or not it
                        // maps to a filter.
                        ResolvedParameter resolved = new ResolvedParameter(rule.ResultEquipmentOption);
                        resolved.IsIncludedInDescriptionChanged += (p, o) => includedInDescriptionChanged.Invoke(p, o);
                        addedParameters.Add(resolved);
                        isAnyRule = true;
                    }
                    else
                    {
                        isAnyRule = false;
                        break;
                    }
                }
                // Entries are appended only after the whole group has run, so a group either adds
                // all its result entries or none of them.
                if (isAnyRule) targetList.AddRange(addedParameters);

            }
        }



        /// <summary>
        /// Searches equipment-level options first, then each symbol in order. The first match on
        /// both ids wins, and null is returned when nothing matches. Symbols may be null, in which
        /// case that search is skipped.
        /// </summary>
        private ParameterOptionDto? FindOptionById(EquipmentDataDto equipmentData, int parameterId, int optionId)
        {
            // Ищем в оборудовании
            ParameterOptionDto? result = equipmentData.EquipmentParameterOptions
                .FirstOrDefault(p => p.ParameterId == parameterId && p.OptionId == optionId);
            if (result != null) return result;

            // Ищем в символах
            if (equipmentData.Symbols != null)
            {
                foreach (var symbol in equipmentData.Symbols)
                {
                    result = symbol.EquipmentParameterOptions
                        .FirstOrDefault(p => p.ParameterId == parameterId && p.OptionId == optionId);
                    if (result != null) return result;
                }
            }

            return null;
        }

        /// <summary>
        /// Wraps an option with a display value supplied by the caller and subscribes it to the
        /// shared callback; each call returns a new instance.
        /// </summary>
        public ResolvedParameter? GetResolvedForGeneralParameter(ParameterOptionDto parameterOption, string value)
        {
            ResolvedParameter resolvedParameter = new ResolvedParameter(parameterOption)
            {
                OptionName = value
            };
            resolvedParameter.IsIncludedInDescriptionChanged += (p, o) => includedInDescriptionChanged.Invoke(p, o);
            return resolvedParameter;
        }
    }
}
