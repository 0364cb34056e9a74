/*
 * Drives a page that shows equipment in a scrolling strip. It loads the chosen equipment's
 * symbols, configuration, engine rules and families through the HTTP provider, and holds the
 * single complete symbol build made from them. ReceiveData fills the list and selects its first
 * entry. Selection then runs LoadDataAsync, which fills the inherited fields, works out which
 * symbols and engines are compatible, pairs mark items with filters and refreshes the selection
 * result. The protected overrides store, clear and expose the build, and turn validation and
 * loading outcomes into WarningMessage text and a summary dialog.
 */
using EquipmentSelection.Symerel.Services.Revit;
using EquipmentSelectionCore.Models;
using EquipmentSelectionCore.Services;
using MoreLinq;
using RevitPluginCore.Commands;
using RevitPluginCore.Infrastructure;
using RevitPluginCore.Models;
using RevitPluginCore.Models.Common;
using RevitPluginCore.Models.Dto;
using RevitPluginCore.Models.Enums;
using RevitPluginCore.Models.Filters;
using RevitPluginCore.Services;
using RevitPluginCore.Services.Revit.Interfaces;
using RevitPluginCore.Services.WPF.Interfaces;
using Serilog.Events;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace EquipmentSelection.Symerel.ViewModels
{
    public class EquipmentSymbolsPageViewModel : BaseEquipmentSymbolsViewModel
    {
        /// <summary>
        /// Offset of the first visible item in the strip. The scroll methods keep it between 0 and
        /// Count - VisibleCount, or at 0 when the whole list fits.
        /// </summary>
        private int _currentIndex = 0;

        public int CurrentIndex
        {
            get => _currentIndex;
            set => SetProperty(ref _currentIndex, value);
        }

        public ICommand ScrollLeftCommand { get; }
        public ICommand ScrollRightCommand { get; }
        public ICommand EquipmentSelectedCommand { get; }

        public ObservableCollection<EquipmentDto> EquipmentList { get; set; }
        public ObservableCollection<FilterMarkItem> FilterMarkItems { get; set; }

        public EquipmentSymbolsPageViewModel(
            IEquipmentDataService equipmentDataService,
            IInfrastructureServices infrastructureServices,
            ILoadingService loadingService,
            IRevitHandlerContext context,
            IAddonConfig config)
            : base(equipmentDataService, infrastructureServices, loadingService, context, config)
        {
            EquipmentList = [];
            FilterMarkItems = [];
            ScrollLeftCommand = new RelayCommand(ScrollLeft);
            ScrollRightCommand = new RelayCommand(ScrollRight);
            // The command parameter arrives as an object, and OnEquipmentSelected ignores anything
            // that is not an EquipmentDto.
            EquipmentSelectedCommand = new RelayCommand(async equipment => await OnEquipmentSelected(equipment));
        }

        /// <summary>
        /// Number of items shown at once. A change re-raises ShowNavigation because that value
        /// depends on it.
        /// </summary>
        private int _visibleCount = 3;

        public int VisibleCount
        {
            get => _visibleCount;
            set
            {
                if (SetProperty(ref _visibleCount, value))
                    UpdateNavigationVisibility();
            }
        }

        /// <summary>
        /// True only when there are more items than fit. A null list compares as false. With 4
        /// items and VisibleCount 3 the arrows show; with 3 items they do not.
        /// </summary>
        public bool ShowNavigation => EquipmentList?.Count > VisibleCount;

        private string _viewHeader;
        public string ViewHeader
        {
            set => SetProperty(ref _viewHeader, value);
            get => _viewHeader;
        }

        public override void ReceiveData(object data)
        {
            if (data is IEnumerable<EquipmentDto> equipmentList)
            {
                // The collection is replaced rather than refilled, so EquipmentList and
                // ShowNavigation are raised explicitly. Payloads that are not equipment lists are
                // ignored.
                EquipmentList = new ObservableCollection<EquipmentDto>(equipmentList);
                OnPropertyChanged(nameof(EquipmentList));

                if (EquipmentList.Any())
                {
                    // This call is not awaited, so ReceiveData returns while loading goes on. If
                    // the first item has the same Id as the current Equipment, nothing is
                    // reloaded.
                    OnEquipmentSelected(EquipmentList.FirstOrDefault());
                }

                UpdateNavigationVisibility();
            }
        }

        /// <summary>
        /// Needed because ShowNavigation is computed and raises no change of its own when
        /// EquipmentList or VisibleCount changes.
        /// </summary>
        private void UpdateNavigationVisibility()
        {
            OnPropertyChanged(nameof(ShowNavigation));
        }

        /// <summary>
        /// Wraps around. With 5 items and VisibleCount 3, index 0 jumps to 2. With 2 items the
        /// target is Math.Max(0, -1) = 0.
        /// </summary>
        private void ScrollLeft()
        {
            if (EquipmentList == null || EquipmentList.Count == 0) return;

            // Если сдвиг = 0, перескакиваем в конец
            if (CurrentIndex > 0)
                CurrentIndex--;
            else
                CurrentIndex = Math.Max(0, EquipmentList.Count - VisibleCount); // максимальный возможный сдвиг
        }

        /// <summary>
        /// With 5 items and VisibleCount 3, maxIndex is 2, so the index steps 0, 1, 2 and then
        /// wraps back to 0.
        /// </summary>
        private void ScrollRight()
        {
            if (EquipmentList == null || EquipmentList.Count == 0) return;

            int maxIndex = Math.Max(0, EquipmentList.Count - VisibleCount);

            // Если сдвиг на максимуме, перескакиваем в начало
            if (CurrentIndex < maxIndex)
                CurrentIndex++;
            else
                CurrentIndex = 0;
        }

        /// <summary>
        /// The one build this page holds. The setter raises the dependent flags and refreshes the
        /// error message only when the reference actually changes.
        /// </summary>
        private CompleteSymbolBuild _completeSymbolBuild;
        public CompleteSymbolBuild CompleteSymbolBuild
        {
            get => _completeSymbolBuild;
            set
            {
                if (SetProperty(ref _completeSymbolBuild, value))
                {
                    OnPropertyChanged(nameof(CanLoad));
                    OnPropertyChanged(nameof(HasCompleteSymbolBuilds));
                    OnPropertyChanged(nameof(HasFamiliesOfCompleteSymbolBuilds));
                    UpdateErrorMessage();
                }
            }
        }

        public bool HasCompleteSymbolBuilds => CompleteSymbolBuild != null;
        public override bool HasFamiliesOfCompleteSymbolBuilds => CompleteSymbolBuild?.Families?.Any() == true;

        private string _warningMessage = string.Empty;
        public string WarningMessage
        {
            get => _warningMessage;
            set => SetProperty(ref _warningMessage, value);
        }

        private async Task OnEquipmentSelected(object value)
        {
            // Selecting the equipment that is already current, compared by Id, does nothing, so
            // repeated clicks do not reload.
            if (value is EquipmentDto equipment && Equipment?.Id != equipment.Id)
            {
                Equipment = equipment;
                // The header takes its category from the first list entry, not from the selected
                // one, and puts the selected description on a second line.
                ViewHeader = EquipmentList.FirstOrDefault()?.CategoryName + "\n" + equipment?.Description;
                await LoadDataAsync(equipment);
            }
        }

        /// <summary>
        /// Sets the loading flag for the whole run and resets it in finally, so a failed request
        /// does not leave the page marked as loading. Any exception is logged and shown in an error
        /// dialog.
        /// </summary>
        private async Task LoadDataAsync(EquipmentDto equipmentDto)
        {
            try
            {
                _loadingService.IsLoading = true;

                if (equipmentDto is not null)
                {
                    // Equipment is replaced by a new object built with the image cache and logger.
                    // The requests below use this new object's Id.
                    Equipment = new EquipmentDto(equipmentDto, _imageCacheService, _logger);
                    
                    // The four requests run one after another. Only the general parameters request
                    // does not take the equipment Id.
                    _allSymbols = await _httpProvider.GetSymbolsByEquipmentIdAsync(Equipment.Id);
                    _equipmentData = await _httpProvider.GetEquipmentConfigurationByIdAsync(Equipment.Id);
                    _equipmentsEnginesRules = await _httpProvider.GetEquipmentEngineOrDriveParametersRulesByIdAsync(Equipment.Id);
                    _generalParameters = await _httpProvider.GetParametersByRelations();

                    await LoadFamiliesAsync(Equipment.Id);

                    // Without a configuration, only the symbols and families are loaded; filters,
                    // compatibility and the selection result keep their previous state.
                    if (_equipmentData is not null)
                    {
                        _equipmentData.Symbols = _allSymbols;

                        // Reset on each load so that engines of the previously selected equipment
                        // do not carry over.
                        _engineOrDrives = [];

                        // Engines attached to symbols take priority and are deduplicated by Id,
                        // keeping the first one. The configuration's own engine list is used only
                        // when no symbol has an engine.
                        if (_equipmentData.Symbols.Any(a => a.EngineOrDrive != null))
                        {
                            _engineOrDrives.AddRange(_equipmentData.Symbols.Where(a => a.EngineOrDrive != null)
                                .Select(a => a.EngineOrDrive)
                                .DistinctBy(x => x.Id));
                        }
                        else if (_equipmentData.EngineOrDrives.Any())
                        {
                            _engineOrDrives.AddRange(_equipmentData.EngineOrDrives);
                        }

                        // Must run before the compatibility check, because
                        // FilterEquipmentParameters and FilterEngineParameters feed both that
                        // check and the mark items.
                        SetDataOfFilters();

                        var (compatibleSymbolIds, compatibleEngineIds) = _compatibleService
                            .GetCompatibleSymbolAndEngineIds(_allSymbols, _engineOrDrives,
                                FilterEquipmentParameters, FilterEngineParameters);

                        RecalculateOptionAvailability(compatibleSymbolIds, compatibleEngineIds);
                        BuildFilterMarkItems(_equipmentData.EquipmentMarkItems, FilterEquipmentParameters);
                        await UpdateSelectionResult();

                        // Runs last, so WarningMessage is empty after a fresh load.
                        OnSelectionUpdated();
                    }
                }
            }
            catch (Exception e)
            {
                _logger.Write(e, ErrorHandlingStrategy.ShowDialog, LogEventLevel.Error, "");
            }
            finally
            {
                _loadingService.IsLoading = false;
            }
        }


        /// <summary>
        /// Pairs each mark item, in Position order, with the filter whose parameter name matches
        /// its ParameterName, ignoring case. Marks with no name, or with no matching filter, get a
        /// null filter.
        /// </summary>
        private void BuildFilterMarkItems(
        IEnumerable<MarkItemDto> markItems,
        IEnumerable<FilterParameter> filterParameters)
        {
            // Filters without a parameter name are skipped. Names must be unique when case is
            // ignored, because ToDictionary throws on a repeated key.
            var lookup = filterParameters
                .Where(f => f?.Parameter?.ParameterName != null)
                .ToDictionary(
                    f => f.Parameter.ParameterName,
                    f => f,
                    StringComparer.OrdinalIgnoreCase);

            var items = markItems
                .OrderBy(m => m.Position)
                .Select(mark =>
                {
                    FilterParameter filter = null;

                    if (!string.IsNullOrEmpty(mark.ParameterName))
                    {
                        lookup.TryGetValue(mark.ParameterName, out filter);
                    }

                    return new FilterMarkItem(mark, filter);
                });

            // A new collection is assigned rather than refilled, so the change is raised by hand.
            FilterMarkItems = [.. items];
            OnPropertyChanged(nameof(FilterMarkItems));
        }

        protected override void SetCurrentBuild(CompleteSymbolBuild build)
            => CompleteSymbolBuild = build;

        protected override void ClearCurrentBuild()
            => CompleteSymbolBuild = null;

        protected override bool HasAnyBuild()
            => CompleteSymbolBuild != null;

        protected override object GetExternalEventPayload()
            => CompleteSymbolBuild;

        /// <summary>
        /// Every mark is accepted as new; this page keeps a single build rather than a list of
        /// builds.
        /// </summary>
        protected override bool IsDuplicateBuild(string mark)
            => false;

        /// <summary>
        /// Adding a symbol starts loading the current build straight away.
        /// </summary>
        protected override void OnSymbolAdded() => OnLoad();

        /// <summary>
        /// Builds one summary dialog. It has a line for each found family, formatted with the
        /// build's mark, plus a not-found line when any entry has key -1 or there are no results at
        /// all. Each family reported as loaded also adds one to the equipment's download statistic.
        /// </summary>
        protected override void OnLoadCompleteCore(ResultsOfLoading resultOfLoading)
        {
            var results = resultOfLoading.Results;

            var messages = new List<string>();

            // Entries keyed -1 are left out here and are reported only through the not-found line
            // below.
            var loadedResults = results
                .Where(a => a.Key != -1)
                .Select(a => a.Value);

            foreach (var result in loadedResults)
            {
                string[] arg = [CompleteSymbolBuild.Mark];
                var message = LoadResultFormatter.FormatFamilyResult(result, arg);

                if (result.IsLoaded)
                {
                    // Blocks until the statistic request finishes, once per loaded family. A
                    // failed request is logged inside it, so the summary dialog still follows.
                    Task.Run(async () => await _httpProvider.IncreaseEquipmentDownloadStatistic(Equipment.Id, 1))
                        .GetAwaiter()
                        .GetResult();
                }

                messages.Add(message);
            }

            if (results.Any(a => a.Key == -1) || results.Count == 0)
            {
                string[] arg = [CompleteSymbolBuild.Mark];
                messages.Add(LoadResultFormatter.FormatNotFoundResult(arg));
            }

            _logger.Write(null, ErrorHandlingStrategy.ShowDialog, LogEventLevel.Information, string.Join("\n", messages));
        }

        protected override void OnEngineValidationInvalid(IEnumerable<string> messages)
        {
            // An empty message list clears the warning; otherwise the messages are joined with
            // spaces.
            WarningMessage = messages.Any()
                ? string.Join(" ", messages)
                : string.Empty;
        }

        /// <summary>
        /// Appends to any existing warning on a new line. Each missing id is shown by the name of
        /// its parameter in AllFilters, or as #id when no filter matches. For example, ids 5 and 7,
        /// where only 5 is known as Power, give "Power, #7".
        /// </summary>
        protected override void OnEngineValidationInsufficientData(IEnumerable<int> missingParameterIds)
        {
            var lacking = string.Join(", ", missingParameterIds.Select(id =>
                AllFilters.FirstOrDefault(p => p.Parameter?.ParameterId == id)?.Parameter?.ParameterName
                ?? $"#{id}"));

            if (!string.IsNullOrEmpty(WarningMessage))
                WarningMessage += "\n";

            WarningMessage += "Для проверки двигателя заполните: " + lacking;
        }

        /// <summary>
        /// Shows the parsed mark and replaces the displayed parameters with the resolved ones.
        /// Those whose ids are in the description set are marked so that RebuildDescriptionString
        /// includes them.
        /// </summary>
        protected override void OnMarkParsingSuccess(CompleteSymbolBuild completeSymbolBuild, List<ResolvedParameter> resolvedParametersFromService)
        {
            MarkingString = completeSymbolBuild.Mark;

            ResultSelectionDisplayed?.Clear();

            foreach (var resolvedParameter in resolvedParametersFromService)
            {
                if (_descriptionParameterIds.Contains(resolvedParameter.ParameterId))
                    resolvedParameter.IsIncludedInDescription = true;

                ResultSelectionDisplayed.Add(resolvedParameter);
            }

            // Refreshes the grouped view so its grouping and filtering take in the newly added
            // items.
            GroupedParameterOptions?.Refresh();

            RebuildDescriptionString();

            HasParametersSelected = true;
            _hasEquipmentParametersSelected = true;
        }

        /// <summary>
        /// Errors are joined with semicolons and replace any earlier warning.
        /// </summary>
        protected override void OnValidationFailed(List<string> errors)
        {
            WarningMessage = string.Join("; ", errors);
        }

        private void OnSelectionUpdated()
        {
            WarningMessage = string.Empty;
        }
    }
}
