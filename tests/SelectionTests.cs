/*
 * Builds one small catalogue in the constructor (three symbols, one engine with a single rule, a
 * two-step conformity chain, a dependent parameter and three mark items) and turns it into
 * equipment and engine filters. Each test selects options, runs the services and checks narrowing,
 * availability, auto-selection, engine validation, configuration, mark, description or validation.
 * xUnit makes a new instance per test, so each starts from unselected filters and a zero change
 * count.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using EquipmentSelectionCore.Services;
using EquipmentSelectionCore.Services.Filter;
using RevitPluginCore.Models;
using RevitPluginCore.Models.Common;
using RevitPluginCore.Models.Dto;
using RevitPluginCore.Models.Filters;
using RevitPluginCore.Services;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Selection logic through the services in the order BaseEquipmentSymbolsViewModel calls them.
    /// </summary>
    public class SelectionTests
    {
        /// <summary>
        /// Gives option o of parameter p, named P plus the id; options are filters by default, so
        /// false keeps a parameter out of the filters, as 50, 60 and 70 are.
        /// </summary>
        private static EquipmentParameterOptionDto Opt(int p, int o, string name, bool filter = true) =>
            new EquipmentParameterOptionDto { ParameterId = p, ParameterName = "P" + p, OptionId = o, OptionName = name, IsFilter = filter };

        private readonly FilterService _filters = new FilterService();
        private readonly CompatibleElementService _compatible = new CompatibleElementService();
        private readonly ResolvedEquipmentParameterService _resolved = new ResolvedEquipmentParameterService();
        private readonly EquipmentDataDto _data;
        private readonly EngineOrDriveDto _engine;
        private readonly ObservableCollection<FilterParameter> _eq;
        private readonly ObservableCollection<FilterParameter> _eng;
        /// <summary>
        /// Counts calls of the selection callback that both filter builds receive.
        /// </summary>
        private int _changes;

        public SelectionTests()
        {
            // Engine 7 offers option 801 of parameter 80 and has one rule: 10:102 required and P30
            // within 1..10.
            _engine = new EngineOrDriveDto
            {
                Id = 7, Name = "Д1",
                ParameterOptions = new List<ParameterOptionDto> { Opt(80, 801, "5") },
                EngineOrDriveRules = new List<EngineOrDriveRuleDto> { new EngineOrDriveRuleDto {
                    EngineOrDriveRuleRequirements = new[] { Opt(10, 102, "400") },
                    EngineOrDriveRuleDiapasons = new[] { new EngineOrDriveRuleDiapasonDto { ParameterId = 30, ParameterName = "P30", MinRequiredValue = 1, MaxRequiredValue = 10 } } } }
            };
            // Symbol 1 is 10:101 with 20:201, symbol 2 is 10:102 with 20:201, symbol 3 is 10:102
            // with 20:202; P30 is typed by the user, 40 applies only when 10 is 102, and mark
            // items are listed out of position order.
            _data = new EquipmentDataDto
            {
                Symbols = new List<SymbolDto>
                {
                    new SymbolDto { Id = 1, EquipmentParameterOptions = { Opt(10, 101, "230"), Opt(20, 201, "10") } },
                    new SymbolDto { Id = 2, EquipmentParameterOptions = { Opt(10, 102, "400"), Opt(20, 201, "10") } },
                    new SymbolDto { Id = 3, EquipmentParameterOptions = { Opt(10, 102, "400"), Opt(20, 202, "16") } },
                },
                EngineOrDrives = { _engine },
                EquipmentParameterOptions =
                {
                    new EquipmentParameterOptionDto { ParameterId = 30, ParameterName = "P30", IsFilter = true, IsUserEntering = true },
                    Opt(40, 401, "A"), Opt(40, 402, "B"), Opt(90, 901, "X"), Opt(90, 902, "Y"),
                    Opt(50, 501, "IP54", false), Opt(60, 601, "a", false), Opt(60, 602, "b", false), Opt(70, 701, "c", false), Opt(70, 702, "d", false),
                },
                // The chain 20:201 -> 60:601 -> 70:701, listed end first.
                ConformingEquipmentParameterOptions =
                {
                    new EquipmentParameterOptionConformityDto { EquipmentParameterId = 60, EquipmentParameterOptionId = 601, ConformingEquipmentParameterId = 70, ConformingEquipmentParameterOptionId = 701 },
                    new EquipmentParameterOptionConformityDto { EquipmentParameterId = 20, EquipmentParameterOptionId = 201, ConformingEquipmentParameterId = 60, ConformingEquipmentParameterOptionId = 601 },
                },
                DependentEquipmentParameters = { new DependentEquipmentParameterDto { ParameterId = 40, MainParameterId = 10, MainParameterOptionId = 102 } },
                EquipmentMarkItems =
                {
                    new MarkItemDto { Position = 2, Prefix = "/", ParameterForFilterId = 20 },
                    new MarkItemDto { Position = 1, Prefix = "K-", ParameterForFilterId = 10 },
                    new MarkItemDto { Position = 3, Prefix = "-", ParameterName = "P30", Suffix = "кВт" },
                },
            };
            _resolved.SetIncludedInDescriptionChangedAction((id, on) => { });
            // Both builds share the change counter, so a selection in either set counts.
            _eq = _filters.BuildEquipmentFilters(_data, (f, o) => _changes++, f => { });
            _eng = _filters.BuildEngineFilters(_data, (f, o) => _changes++, f => { });
        }

        private FilterParameter F(int id) => _eq.Concat(_eng).Single(f => f.Parameter.ParameterId == id);
        /// <summary>
        /// The first test expects exactly one callback per Select.
        /// </summary>
        private void Select(int id, int option) => F(id).SelectedOption = F(id).Options.Single(o => o.OptionId == option);

        /// <summary>RecalculateOptionAvailability as the view model runs it.</summary>
        private void Recalculate(bool skipAutoSelection = false)
        {
            // Each step feeds the next: compatible ids and resolved parameters go into equipment
            // handling, whose rules go into engine handling; conformity is checked over both sets
            // before auto-selection runs, engine filters first.
            var (symbols, engines) = _compatible.GetCompatibleSymbolAndEngineIds(_data.Symbols, _data.EngineOrDrives, _eq, _eng);
            var equipment = _resolved.GetResolvedEquipmentParameters(_eq);
            var candidate = _compatible.GetSingleCompatibleSymbol(_data.Symbols, _eq, _eng);
            var rules = _filters.HandlingEquipmentFilters(_data, _eq, equipment, symbols, candidate, _data.Symbols.Any());
            _filters.HandlingEngineFilters(equipment, engines, rules, _data.EngineOrDrives, _eng);
            _filters.CheckingUnselectedFiltersByConforming(_data, null, _eq.Concat(_eng));
            _filters.AutoSelecting(_eng.Concat(_eq), skipAutoSelection);
        }

        /// <summary>
        /// A null rules list becomes an empty one, so tests pass rules only when they check them.
        /// </summary>
        private List<ResolvedParameter> Configuration(EngineOrDriveDto engine, List<EquipmentEngineOrDriveParametersRuleDto> rules = null) =>
            _resolved.BuildCompleteConfiguration(_eq, _eng, _data.ConformingEquipmentParameterOptions, _data.EquipmentParameterOptions,
                rules ?? new List<EquipmentEngineOrDriveParametersRuleDto>(), null, engine, _data, _compatible);

        [Fact]
        public void FiltersAreBuiltFromConfigurationAndReportChanges()
        {
            // Only filter-flagged parameters become equipment filters: 10 and 20 from the symbols,
            // 30, 40 and 90 from the catalogue; 80 is in the engine set. Sorted, as the order is
            // not checked.
            Assert.Equal(new[] { 10, 20, 30, 40, 90 }, _eq.Select(f => f.Parameter.ParameterId).OrderBy(i => i));
            // Option 102 is on symbols 2 and 3, so both ids are its sources.
            Assert.Equal(new[] { 2, 3 }, F(10).Options.Single(o => o.OptionId == 102).SourceSymbolIds.OrderBy(i => i));
            Assert.True(F(30).IsUserEntering);
            Assert.Empty(F(30).Options);
            Assert.True(F(80).IsEngineOwner);
            Assert.Equal(new[] { 7 }, F(80).Options[0].SourceEngineIds);
            Select(10, 101);
            Assert.Equal(1, _changes);
        }

        [Fact]
        public void SelectionNarrowsSymbolsAndDisablesOptions()
        {
            // Only symbol 3 has 20:202, so 10:101 (symbol 1 only) is expected disabled, 10:102
            // enabled, and parameter 20 recorded as what blocks filter 10.
            Select(20, 202);
            Recalculate(skipAutoSelection: true);
            Assert.Equal(new[] { 3 }, _compatible.GetCompatibleSymbolAndEngineIds(_data.Symbols, _data.EngineOrDrives, _eq, _eng).compatibleSymbolIds);
            Assert.False(F(10).Options.Single(o => o.OptionId == 101).IsEnabled);
            Assert.True(F(10).Options.Single(o => o.OptionId == 102).IsEnabled);
            Assert.Contains(20, F(10).BlockedByParameterIds);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void SingleRemainingOptionIsAutoSelectedUnlessSkipped(bool skip)
        {
            // 10:101 leaves symbol 1, whose P20 is 201, so 201 is selected automatically unless
            // skipped; P90's two options belong to no symbol, so it stays empty either way.
            Select(10, 101);
            Recalculate(skip);
            Assert.Equal(skip ? null : (int?)201, F(20).SelectedOption?.OptionId);
            Assert.Null(F(90).SelectedOption);
        }

        [Fact]
        public void EngineValidationGivesEachStatus()
        {
            Select(10, 102);
            // The rule's 10:102 is met but P30 has no value, so the data is insufficient and 30 is
            // named as missing.
            var insufficient = _compatible.EngineSatisfiesRules(_resolved.GetResolvedEquipmentParameters(_eq), _engine);
            Assert.Equal(EngineValidationStatus.InsufficientData, insufficient.Status);
            Assert.Equal(new[] { 30 }, insufficient.MissingParameterIds);

            // 5 lies in 1..10, so the engine's only rule is expected as the match.
            F(30).UserInput = "5";
            var valid = _compatible.EngineSatisfiesRules(_resolved.GetResolvedEquipmentParameters(_eq), _engine);
            Assert.Equal(EngineValidationStatus.Valid, valid.Status);
            Assert.Same(_engine.EngineOrDriveRules[0], valid.MatchedRule);

            // 50 is outside 1..10; the single message is expected to quote it.
            F(30).UserInput = "50";
            var invalid = _compatible.EngineSatisfiesRules(_resolved.GetResolvedEquipmentParameters(_eq), _engine);
            Assert.Equal(EngineValidationStatus.Invalid, invalid.Status);
            Assert.Contains("50", Assert.Single(invalid.Messages));
        }

        [Fact]
        public void CompleteConfigurationResolvesConformitiesSingleOptionAndForcedEngineRule()
        {
            // These selections fit symbol 2 only and meet the test rule's conditions 10:102 and
            // 80:801.
            Select(10, 102);
            Select(20, 201);
            Select(90, 901);
            Select(80, 801);
            F(30).UserInput = "5";
            var rule = new EquipmentEngineOrDriveParametersRuleDto
            {
                RuleGroupId = 1, ConditionEquipmentOption = Opt(10, 102, "400"), ConditionEngineOption = Opt(80, 801, "5"), ResultEquipmentOption = Opt(90, 902, "Y")
            };
            var config = Configuration(_engine, new List<EquipmentEngineOrDriveParametersRuleDto> { rule });

            // The chain 20:201 to 60:601 to 70:701 is followed through both steps although listed
            // end first, and P50, with its one option, is included though no filter holds it.
            Assert.Contains(config, p => p.ParameterId == 70 && p.OptionId == 701);
            Assert.Contains(config, p => p.ParameterId == 50 && p.OptionId == 501);
            // The rule result 902 replaces the chosen 901 in the configuration and on the filter
            // itself, and leaves 901 disabled.
            Assert.Equal(new[] { 902 }, config.Where(p => p.ParameterId == 90).Select(p => p.OptionId));
            Assert.Equal(902, F(90).SelectedOption.OptionId);
            Assert.False(F(90).Options.Single(o => o.OptionId == 901).IsEnabled);
        }

        [Fact]
        public void EngineRuleGroupWithAFailingRuleLeavesTheChoiceAlone()
        {
            Select(10, 102);
            Select(90, 901);
            Select(80, 801);
            F(30).UserInput = "5";
            // Both rules share group 1; the second needs 20:202 while P20 is unselected, so the
            // whole group is expected not to apply and 901 stays.
            var rules = new List<EquipmentEngineOrDriveParametersRuleDto>
            {
                new() { RuleGroupId = 1, ConditionEquipmentOption = Opt(10, 102, "400"), ConditionEngineOption = Opt(80, 801, "5"), ResultEquipmentOption = Opt(90, 902, "Y") },
                new() { RuleGroupId = 1, ConditionEquipmentOption = Opt(20, 202, "16"), ConditionEngineOption = Opt(80, 801, "5"), ResultEquipmentOption = Opt(40, 402, "B") },
            };
            var config = Configuration(_engine, rules);

            Assert.Equal(new[] { 901 }, config.Where(p => p.ParameterId == 90).Select(p => p.OptionId));
            Assert.Equal(901, F(90).SelectedOption.OptionId);
        }

        [Fact]
        public void DependentParameterIsVisibleOnlyForItsMainOption()
        {
            // Nothing is selected yet, so parameter 40, which depends on 10:102, is hidden.
            _filters.UpdateDependentParametersVisibility(_eq, _data.DependentEquipmentParameters);
            Assert.False(F(40).IsVisible);
            Select(10, 102);
            _filters.UpdateDependentParametersVisibility(_eq, _data.DependentEquipmentParameters);
            Assert.True(F(40).IsVisible);
        }

        [Fact]
        public void MarkShowsMissingPositionAndDescriptionFollowsInclusion()
        {
            Select(10, 102);
            Select(20, 201);
            var builder = new GeneralParameterValueBuilderService();
            // Mark items go by Position, not list order: 1 gives K- with P10 (400), 2 gives / with
            // P20 (10), 3 gives - with P30 by name and кВт; P30 has no value yet, so its place
            // shows [---] without prefix or suffix.
            var config = Configuration(null);
            Assert.Equal("K-400/10[---]", builder.BuildMarkingString(_data, config));
            F(30).UserInput = "5";
            Assert.Equal("K-400/10-5кВт", builder.BuildMarkingString(_data, Configuration(null)));

            var equipment = new EquipmentDto { Name = "Пускатель" };
            // Only P20 is marked for the description, so the text is the equipment name followed
            // by P20 and its option name.
            config.Single(p => p.ParameterId == 20).IsIncludedInDescription = true;
            var description = builder.BuildDescriptionString(equipment, config.Where(p => p.IsIncludedInDescription));
            Assert.Equal("Пускатель P20: 10", description);
        }

        [Fact]
        public void ValidationReportsOutOfRangeValueAndContradictorySelection()
        {
            Select(10, 102);
            F(30).UserInput = "50";
            // Auto-selection is skipped so the selections stay as set; the engine rule's range
            // 1..10 is then expected on filter 30, and 50 falls outside it.
            Recalculate(skipAutoSelection: true);
            Assert.Equal((1, 10), (F(30).MinValue, F(30).MaxValue));
            var result = ConfigurationValidator.Validate(_data, _data.Symbols, _filters, _compatible, Configuration(null), _eq, _eng);
            Assert.False(result.IsValid);
            Assert.True(F(30).HasValidationError);

            F(30).UserInput = "5";
            // 10:101 with 20:202 matches no symbol (symbol 1 has 201, symbol 3 has 102);
            // Recalculate is not run, so nothing changes the selection, and the one error says no
            // symbol fits.
            Select(10, 101);
            Select(20, 202);
            result = ConfigurationValidator.Validate(_data, _data.Symbols, _filters, _compatible, Configuration(null), _eq, _eng);
            Assert.Equal("Нет типоразмера, подходящего под выбранные параметры", Assert.Single(result.Errors));
        }
    }
}
