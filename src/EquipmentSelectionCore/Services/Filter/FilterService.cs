/*
 * Builds the equipment and engine filter lists from equipment data, then recomputes which options
 * are enabled, blocked or auto-selected. Building groups the source options by parameter and then
 * by option, and records which symbols or engines offer each option. HandlingEquipmentFilters
 * returns the engine rules that HandlingEngineFilters needs. SetAvailability overwrites every
 * option's IsEnabled, so conformity narrowing only lasts if it runs afterwards. AutoSelecting
 * reads IsEnabled, so it comes last.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using EquipmentSelectionCore.Services.Filter.Interfaces;
using Newtonsoft.Json;
using RevitPluginCore.Models;
using RevitPluginCore.Models.Common;
using RevitPluginCore.Models.Dto;
using RevitPluginCore.Models.Filters;

namespace EquipmentSelectionCore.Services.Filter
{
    internal class FilterService : IFilterService
    {
        public ObservableCollection<FilterParameter> BuildEquipmentFilters(EquipmentDataDto equipmentData,
            Action<FilterParameter, FilterOption> optionChanged, Action<FilterParameter> resetRequested)
        {
            // Equipment-level options belong to no symbol; symbol options remember their symbol.
            var sources = equipmentData.EquipmentParameterOptions.Select(o => (option: o, symbolId: (int?)null))
                .Concat(equipmentData.Symbols.SelectMany(s => s.EquipmentParameterOptions.Select(o => (option: o, symbolId: (int?)s.Id))))
                .Where(x => x.option.IsFilter);

            var filters = new ObservableCollection<FilterParameter>();
            // The first source option of each parameter sets the filter's typed and empty flags
            // for the whole group.
            foreach (var group in sources.GroupBy(x => x.option.ParameterId))
            {
                var first = group.First().option;
                var filter = NewFilter(first, optionChanged, resetRequested);
                filter.EquipmentSourceParameter = first;
                filter.IsUserEntering = first.IsUserEntering;
                filter.IsEmpty = first.IsEmpty;

                // Typed and empty parameters take text, not options.
                if (!first.IsUserEntering && !first.IsEmpty)
                {
                    // Example: option 5 offered by symbols 1 and 3 and also at equipment level
                    // gets SourceSymbolIds {1, 3}. An option offered only at equipment level gets
                    // an empty set and stays available.
                    foreach (var byOption in group.GroupBy(x => x.option.OptionId))
                    {
                        var option = Copy(byOption.First().option);
                        option.SourceSymbolIds = new HashSet<int>(byOption.Where(x => x.symbolId.HasValue).Select(x => x.symbolId.Value));
                        filter.Options.Add(option);
                    }
                }
                filters.Add(filter);
            }
            return filters;
        }

        public ObservableCollection<FilterParameter> BuildEngineFilters(EquipmentDataDto equipmentData,
            Action<FilterParameter, FilterOption> optionChanged, Action<FilterParameter> resetRequested)
        {
            // Engines with no parameter options add nothing to the filters.
            var sources = Engines(equipmentData)
                .SelectMany(e => (e.ParameterOptions ?? new List<ParameterOptionDto>()).Select(o => (option: o, engineId: e.Id)));

            var filters = new ObservableCollection<FilterParameter>();
            foreach (var group in sources.GroupBy(x => x.option.ParameterId))
            {
                var filter = NewFilter(group.First().option, optionChanged, resetRequested);
                // The engine-owner flag keeps these filters out of conformity narrowing and
                // separates them in the contradiction check.
                filter.IsEngineOwner = true;
                foreach (var byOption in group.GroupBy(x => x.option.OptionId))
                {
                    var option = Copy(byOption.First().option);
                    option.SourceEngineIds = new HashSet<int>(byOption.Select(x => x.engineId));
                    filter.Options.Add(option);
                }
                filters.Add(filter);
            }
            return filters;
        }

        public void UpdateFilterParameters(ObservableCollection<FilterParameter> target, IEnumerable<FilterParameter> filters)
        {
            // The source is copied before Clear so that the items survive when filters is the
            // target itself or a query over it.
            var list = filters.ToList();
            target.Clear();
            foreach (var filter in list)
                target.Add(filter);
        }

        public ObservableCollection<FilterParameter> UpdateDependentParametersVisibility(ObservableCollection<FilterParameter> filters,
            List<DependentEquipmentParameterDto> dependentParameters)
        {
            foreach (var filter in filters)
            {
                // A filter with no dependency entries keeps whatever visibility it already has.
                var dependencies = dependentParameters.Where(d => d.ParameterId == filter.Parameter.ParameterId).ToList();
                // The filter is visible when any one of its main parameters has the required
                // option selected. Example: it depends on option 8 of parameter 2 or option 9 of
                // parameter 4, and either selection shows it.
                if (dependencies.Any())
                    filter.IsVisible = dependencies.Any(d => filters.Any(f =>
                        f.Parameter.ParameterId == d.MainParameterId && f.SelectedOption?.OptionId == d.MainParameterOptionId));
            }
            return filters;
        }

        public List<EngineOrDriveRuleDto> HandlingEquipmentFilters(EquipmentDataDto equipmentData, ObservableCollection<FilterParameter> filters,
            List<ResolvedParameter> equipmentParameters, HashSet<int> compatibleSymbolIds, SymbolDto symbolCandidate, bool hasSymbols)
        {
            // Rules of the single remaining symbol's engine, else of every engine; a rule the
            // selected options contradict no longer counts. Typed values are left out here, so a
            // value outside its range does not remove the range that bounds it.
            var engines = symbolCandidate?.EngineOrDrive != null ? new List<EngineOrDriveDto> { symbolCandidate.EngineOrDrive } : Engines(equipmentData);
            // Rules that only lack data are kept, because only Invalid rules are dropped.
            var selectedOptions = equipmentParameters.Where(p => !p.IsUserEntering).ToList();
            var rules = engines.SelectMany(e => e.EngineOrDriveRules ?? new List<EngineOrDriveRuleDto>())
                .Where(r => CompatibleElementService.CheckRule(r, selectedOptions, new List<string>(), new List<int>()) != EngineValidationStatus.Invalid)
                .ToList();

            // The ranges of these rules bound the typed values.
            foreach (var filter in filters.Where(f => f.IsUserEntering))
            {
                // Ranges are merged into one envelope. Example: 100–300 and 200–500 give 100–500.
                // A filter with no ranges keeps its previous bounds.
                var ranges = rules.SelectMany(r => r.EngineOrDriveRuleDiapasons ?? Enumerable.Empty<EngineOrDriveRuleDiapasonDto>())
                    .Where(d => d.ParameterId == filter.Parameter.ParameterId).ToList();
                if (!ranges.Any()) continue;
                filter.MinValue = ranges.Min(d => d.MinRequiredValue);
                filter.MaxValue = ranges.Max(d => d.MaxRequiredValue);
            }

            // When hasSymbols is false, no option is restricted by symbols, and only engine-rule
            // blocks disable options.
            SetAvailability(filters, o => o.SourceSymbolIds, compatibleSymbolIds, hasSymbols);
            return rules;
        }

        public void HandlingEngineFilters(List<ResolvedParameter> equipmentParameters, HashSet<int> compatibleEngineIds,
            List<EngineOrDriveRuleDto> rules, List<EngineOrDriveDto> engineOrDrives, ObservableCollection<FilterParameter> filters)
        {
            // An engine with rules stays available only while one of its rules still counts.
            var allowed = new HashSet<int>(engineOrDrives
                .Where(e => compatibleEngineIds.Contains(e.Id)
                            && (e.EngineOrDriveRules == null || !e.EngineOrDriveRules.Any() || e.EngineOrDriveRules.Any(rules.Contains)))
                .Select(e => e.Id));

            // Engine options are always restricted to the allowed engines. An option tied to no
            // engine still passes.
            SetAvailability(filters, o => o.SourceEngineIds, allowed, true);
        }

        public void CheckingUnselectedFiltersByConforming(EquipmentDataDto equipmentData, SymbolDto selectedSymbol, IEnumerable<FilterParameter> filters)
        {
            // Equipment-wide and symbol-level conformities are brought to one tuple shape so a
            // single loop can handle both.
            var conformities = equipmentData.ConformingEquipmentParameterOptions
                .Select(c => (targetId: c.EquipmentParameterId, targetOption: c.EquipmentParameterOptionId,
                              conformingId: c.ConformingEquipmentParameterId, conformingOption: c.ConformingEquipmentParameterOptionId))
                .Concat((selectedSymbol?.ConformingEquipmentParameterOptions ?? new List<SymbolParameterOptionConformityDto>())
                    .Select(c => (targetId: c.TargetParameterId, targetOption: c.TargetParameterOptionId,
                                  conformingId: c.ConformingParameterId, conformingOption: c.ConformingParameterOptionId)))
                .ToList();

            var equipmentFilters = filters.Where(f => !f.IsEngineOwner).ToList();
            // Only unselected equipment filters that take options are narrowed. Engine filters and
            // filters with a selection are left alone.
            foreach (var filter in equipmentFilters.Where(f => f.SelectedOption == null && !f.IsUserEntering))
            {
                foreach (var c in conformities.Where(c => c.conformingId == filter.Parameter.ParameterId))
                {
                    // Only a selected target option imposes its conforming option.
                    if (!equipmentFilters.Any(f => f.Parameter.ParameterId == c.targetId && f.SelectedOption?.OptionId == c.targetOption))
                        continue;

                    // Example: option 2 of parameter 1 is selected and a conformity ties it to
                    // option 6 of parameter 3, so every option of parameter 3 except 6 is
                    // disabled. Two such conformities that name different options disable all of
                    // them.
                    foreach (var option in filter.Options.Where(o => o.OptionId != c.conformingOption))
                        option.IsEnabled = false;
                    // Recording the target links the two filters, so resetting the target also
                    // resets this one.
                    filter.BlockedByParameterIds.Add(c.targetId);
                }
            }
        }

        public void AutoSelecting(IEnumerable<FilterParameter> filters, bool skipAutoSelection)
        {
            if (skipAutoSelection) return;

            // A selection raises a recalculation at once, so each filter is checked as it is reached.
            foreach (var filter in filters.ToList())
            {
                var enabled = filter.Options.Where(o => o.IsEnabled).ToList();
                // A filter is filled only when it is visible, unselected, not typed, and has
                // exactly one enabled option.
                if (!filter.IsVisible || filter.SelectedOption != null || filter.IsUserEntering || enabled.Count != 1) continue;
                // The flag is set before the selection, so it is already true when the selection
                // change is handled.
                filter.IsSingleOptionAutoSelected = true;
                filter.SelectedOption = enabled[0];
            }
        }

        /// <summary>
        /// An option is available when one of the allowed elements offers it (options tied to no
        /// element always are) and no engine rule blocks it. The other filters whose selection
        /// rules an option out are recorded as blocking its filter, so their reset resets it too.
        /// </summary>
        private static void SetAvailability(IEnumerable<FilterParameter> filters, Func<FilterOption, HashSet<int>> sources, HashSet<int> allowed, bool restrict)
        {
            var list = filters.ToList();
            foreach (var filter in list)
            {
                foreach (var option in filter.Options)
                {
                    // An option is offered when there is no restriction, when it is tied to no
                    // element, or when it shares an id with the allowed set.
                    bool offered = !restrict || sources(option).Count == 0 || sources(option).Overlaps(allowed);
                    // A block from an engine rule disables even an option that is offered.
                    option.IsEnabled = offered && option.BlockedByEngineRules.Count == 0;
                    if (offered) continue;

                    // Example: an option offered by symbols {1, 2}, and another filter whose
                    // selection comes only from symbol {3}, so that filter is recorded as
                    // blocking. Entries only accumulate here and are never removed.
                    foreach (var other in list.Where(f => f != filter && f.SelectedOption != null
                                 && sources(f.SelectedOption).Count > 0 && !sources(f.SelectedOption).Overlaps(sources(option))))
                        filter.BlockedByParameterIds.Add(other.Parameter.ParameterId);
                }
            }
        }

        private static FilterParameter NewFilter(ParameterOptionDto first, Action<FilterParameter, FilterOption> optionChanged, Action<FilterParameter> resetRequested)
        {
            var filter = new FilterParameter { Parameter = first, IsPriority = first.IsPriority, Priority = first.Priority };
            // The callback receives the filter's current selection. The event's own arguments are
            // ignored.
            filter.SelectionChanged += (name, value) => optionChanged(filter, filter.SelectedOption);
            filter.ResetRequested += _ => resetRequested(filter);
            return filter;
        }

        /// <summary>
        /// Engines carried by symbols, one per Id; the equipment's own list when no symbol has one.
        /// </summary>
        private static List<EngineOrDriveDto> Engines(EquipmentDataDto equipmentData)
        {
            // Engines are deduplicated by Id, keeping the first instance met.
            var symbolEngines = equipmentData.Symbols.Where(s => s.EngineOrDrive != null).Select(s => s.EngineOrDrive)
                .GroupBy(e => e.Id).Select(g => g.First()).ToList();
            return symbolEngines.Any() ? symbolEngines : equipmentData.EngineOrDrives;
        }

        private static FilterOption Copy(ParameterOptionDto option)
        {
            // The JSON round trip yields a separate FilterOption, so later changes to its sets and
            // flags leave the DTO as it was. Properties are matched by name.
            return JsonConvert.DeserializeObject<FilterOption>(JsonConvert.SerializeObject(option));
        }
    }
}
