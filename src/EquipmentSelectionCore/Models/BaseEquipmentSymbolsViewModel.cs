/*
 * Turns equipment data into equipment and engine filter parameters, recalculates which symbols and
 * engines stay compatible after each option change, and rebuilds the resolved parameter list,
 * description and marking string from that selection. A chosen configuration becomes a
 * CompleteSymbolBuild in one of two ways: from the filters through OnAddSelectedSymbolAsync, or
 * from a typed mark parsed by the HTTP service through OnMarkParsing. Derived classes decide where
 * builds are kept through the abstract hooks. Loading goes through a Revit external event whose
 * handler is configured with the derived class's payload, and its completion callback reports
 * project info before calling OnLoadCompleteCore. The protected data lists such as _equipmentData,
 * _allSymbols, _engineOrDrives and _generalParameters are never assigned in this class. They must
 * be filled before SetDataOfFilters and UpdateSelectionResult run, since both read them without
 * null checks.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Data;
using System.Windows.Input;
using Autodesk.Revit.UI;
using EquipmentSelectionCore.Infrastructure;
using EquipmentSelectionCore.Models.Common;
using EquipmentSelectionCore.Services;
using EquipmentSelectionCore.Services.Filter;
using EquipmentSelectionCore.Services.Filter.Interfaces;
using RevitPluginCore.Commands;
using RevitPluginCore.Infrastructure;
using RevitPluginCore.Infrastructure.Converters;
using RevitPluginCore.Interfaces;
using RevitPluginCore.Models;
using RevitPluginCore.Models.Common;
using RevitPluginCore.Models.Dto;
using RevitPluginCore.Models.Enums;
using RevitPluginCore.Models.Filters;
using RevitPluginCore.Models.Requests;
using RevitPluginCore.Services;
using RevitPluginCore.Services.Http.Interfaces;
using RevitPluginCore.Services.Revit;
using RevitPluginCore.Services.Revit.Interfaces;
using RevitPluginCore.Services.WPF.Interfaces;
using Serilog.Events;

namespace EquipmentSelectionCore.Models
{
    /// <summary>
    /// IDataReceiver is met only through the abstract ReceiveData, so the shape of the received
    /// data is left to derived classes.
    /// </summary>
    public abstract class BaseEquipmentSymbolsViewModel : BaseViewModel, IDataReceiver
    {
        protected readonly IHttpProvider _httpProvider;
        protected readonly IGeneralParameterValueBuilderService _generalParameterValueBuilderService;
        protected readonly IImageCacheService _imageCacheService;
        protected readonly IFilterService _filterService;
        protected readonly ICompatibleElementService _compatibleService;
        protected readonly IResolvedEquipmentParameterService _resolvedService;
        protected readonly ILoadingService _loadingService;
        protected readonly ILogService _logger;
        protected readonly IAddonConfig _config;
        /// <summary>
        /// The event and its handler come from the Revit handler context. OnLoad configures the
        /// handler before raising the event, and Revit runs the handler later in its API context,
        /// where the configured callbacks fire.
        /// </summary>
        protected readonly ExternalEvent _externalEvent;
        protected readonly LoadSymbolsEventHandler _externalHandler;

        // Базовые коллекции данных (общие для всех проектов)
        protected bool _isBatchUpdate;
        /// <summary>
        /// Read without null checks by SetDataOfFilters, BuildCompleteConfiguration,
        /// RecalculateOptionAvailability and UpdateSelectionResult.
        /// </summary>
        protected EquipmentDataDto _equipmentData;
        protected List<EquipmentEngineOrDriveParametersRuleDto> _equipmentsEnginesRules;

        protected List<SymbolDto> _allSymbols;
        protected List<EngineOrDriveDto> _engineOrDrives;
        protected List<ParameterOptionDto> _generalParameters;
        protected List<FamilyDto> _families;
        /// <summary>
        /// Ids of parameters included in the description. SetDataOfFilters seeds it with every
        /// filter's parameter id, so all start included, and DescriptionChanged toggles single ids.
        /// It is null until SetDataOfFilters creates it.
        /// </summary>
        protected List<int> _descriptionParameterIds;

        /// <summary>
        /// Both flags are recomputed only in CheckFiltersAreSelected and keep their last values
        /// until the next pass. OnAddSelectedSymbolAsync reads them to decide whether a build may
        /// be added.
        /// </summary>
        protected bool _hasEngineParametersSelected = false;
        protected bool _hasEquipmentParametersSelected = false;
        /// <summary>
        /// True only while ResetParameterWithDependencies runs, and passed to AutoSelecting during
        /// the recalculation it triggers. The finally block there sets it back to false even if
        /// that recalculation throws.
        /// </summary>
        protected bool _skipAutoSelection = false;

        /// <summary>
        /// Holds engine filters followed by equipment filters. UpdateSelectionResult replaces the
        /// instance instead of editing it, which is why SetDataOfFilters compares the view's
        /// SourceCollection with it.
        /// </summary>
        private ObservableCollection<FilterParameter> _allFilters = new ObservableCollection<FilterParameter>();
        private ObservableCollection<FilterParameter> _filterEquipmentParameters;
        private ObservableCollection<FilterParameter> _filterEngineParameters;
        private ListCollectionView _groupedFilterParameters;
        private ListCollectionView _groupedParameterOptions;
        private SymbolDto _selectedSymbol;
        private EngineOrDriveDto _selectedEngine;
        private EquipmentDto _equipment;
        private string _markingString = string.Empty;
        private string _descriptionString = string.Empty;
        private bool _hasParametersSelected = false;
        private bool _hasProject;
        private bool _hasValidationError;
        private string _validationErrorMessage;
        private string _errorMessage;
        /// <summary>
        /// Derived classes own the storage of CompleteSymbolBuild objects through these hooks:
        /// setting, clearing, checking for any, and detecting a duplicate by mark. They also supply
        /// the external-event payload and finish loading.
        /// </summary>
        protected abstract void SetCurrentBuild(CompleteSymbolBuild build);
        protected abstract void ClearCurrentBuild();
        protected abstract bool HasAnyBuild();
        protected abstract object GetExternalEventPayload();
        protected abstract void OnLoadCompleteCore(ResultsOfLoading resultOfLoading);
        protected abstract bool IsDuplicateBuild(string mark);
        public abstract void ReceiveData(object data);
        /// <summary>
        /// Feeds CanLoad and branch 3c of UpdateErrorMessage.
        /// </summary>
        public abstract bool HasFamiliesOfCompleteSymbolBuilds { get; }
        public ICommand AddSelectedSymbolCommand { get; }
        public ICommand RemoveCompleteSymbolBuildCommand { get; }
        public ICommand LoadCommand { get; }
        public ICommand ResetAllFilters { get; }
        public ICommand MarkParsing { get; }
        public ObservableCollection<FilterParameter> FilterEquipmentParameters { get => _filterEquipmentParameters; set => SetProperty(ref _filterEquipmentParameters, value); }
        public ObservableCollection<FilterParameter> FilterEngineParameters { get => _filterEngineParameters; set => SetProperty(ref _filterEngineParameters, value); }
        public ObservableCollection<ResolvedParameter> ResultSelectionDisplayed { get; set; }
        /// <summary>
        /// Unlike the SetProperty-based properties, this setter raises a change notification on
        /// every assignment, even when the same instance is assigned.
        /// </summary>
        public ObservableCollection<FilterParameter> AllFilters { get => _allFilters; set { _allFilters = value; OnPropertyChanged(nameof(AllFilters)); } }
        public ListCollectionView GroupedFilterParameters { get => _groupedFilterParameters; set => SetProperty(ref _groupedFilterParameters, value); }
        public ListCollectionView GroupedParameterOptions { get => _groupedParameterOptions; set => SetProperty(ref _groupedParameterOptions, value); }
        public SymbolDto SelectedSymbol { get => _selectedSymbol; set => SetProperty(ref _selectedSymbol, value); }
        public EngineOrDriveDto SelectedEngine { get => _selectedEngine; set => SetProperty(ref _selectedEngine, value); }
        public EquipmentDto Equipment
        {
            get => _equipment;
            set
            {
                // Re-evaluates ErrorMessage only when SetProperty reports an actual change.
                if (SetProperty(ref _equipment, value)) UpdateErrorMessage();
            }
        }
        public string MarkingString
        {
            get => _markingString;
            set
            {
                // Each new value is logged at Information level before it is stored, while
                // assigning the same string logs nothing.
                if(_markingString != value)
                    _logger.Write(null, ErrorHandlingStrategy.LogOnly, LogEventLevel.Information, value);
                SetProperty(ref _markingString, value);
            }
        }

        public string DescriptionString { get => _descriptionString; set => SetProperty(ref _descriptionString, value); }
        public bool HasParametersSelected { get => _hasParametersSelected; set => SetProperty(ref _hasParametersSelected, value); }
        public bool HasProject { get => _hasProject; set { if (SetProperty(ref _hasProject, value)) UpdateErrorMessage(); } }
        /// <summary>
        /// False both before families are fetched (null) and when the fetched list is empty.
        /// </summary>
        public bool HasFamilies => _families?.Any() == true;
        public bool HasValidationError { get => _hasValidationError; set => SetProperty(ref _hasValidationError, value); }
        public string ValidationErrorMessage
        {
            get => _validationErrorMessage;
            set
            {
                // ValidationErrorMessage and ErrorMessage mirror each other. Setting this one
                // assigns ErrorMessage, whose setter writes _validationErrorMessage directly with
                // the same value. The chain therefore stops after one round instead of recursing.
                if (SetProperty(ref _validationErrorMessage, value))
                {
                    ErrorMessage = value;
                }
            }
        }
        public string ErrorMessage
        {
            get => _errorMessage;
            set
            {
                if (SetProperty(ref _errorMessage, value))
                {
                    // Writes the field instead of the property and raises the notification by
                    // hand, so a change made here never re-enters the ValidationErrorMessage
                    // setter.
                    _validationErrorMessage = value;
                    OnPropertyChanged(nameof(ValidationErrorMessage));
                }
            }
        }

        /// <summary>
        /// This value is computed and has no notification of its own. OnProjectStateChanged and
        /// LoadFamiliesAsync raise its change explicitly.
        /// </summary>
        public bool CanLoad => HasFamiliesOfCompleteSymbolBuilds && HasProject;

        /// <summary>
        /// These hooks do nothing by default. UpdateSelectionResult, EngineValidation,
        /// OnAddSelectedSymbolAsync and OnMarkParsing call them so derived classes can react.
        /// </summary>
        protected virtual void OnEngineValidationInvalid(IEnumerable<string> messages) { }
        protected virtual void OnEngineValidationInsufficientData(IEnumerable<int> missingParameterIds) { }
        protected virtual void OnValidationFailed(List<string> errors) { }
        /// <summary>
        /// By default a build is created only when none exists yet. Later adds from the filters
        /// then skip creation but still call OnSymbolAdded.
        /// </summary>
        protected virtual bool ShouldCreateNewBuild() => !HasAnyBuild();
        protected virtual void OnSymbolAdded() { }
        protected virtual void OnRemoveCompleteSymbolBuild(object obj) { }
        protected virtual void OnMarkParsingSuccess(CompleteSymbolBuild completeSymbolBuild, List<ResolvedParameter> resolvedParametersFromService) { }

        /// <summary>
        /// Takes the needed services out of the two aggregates, subscribes to project state changes
        /// and creates the commands.
        /// </summary>
        protected BaseEquipmentSymbolsViewModel(
            IEquipmentDataService equipmentDataService,
            IInfrastructureServices infrastructureServices,
            ILoadingService loadingService,
            IRevitHandlerContext context,
            IAddonConfig config)
        {
            _generalParameterValueBuilderService = equipmentDataService.MarkService;
            _filterService = equipmentDataService.FilterService;
            _compatibleService = equipmentDataService.CompatibleService;
            _resolvedService = equipmentDataService.ResolvedService;

            _httpProvider = infrastructureServices.HttpService;
            _imageCacheService = infrastructureServices.ImageCacheService;
            _logger = infrastructureServices.Logger;
            _loadingService = loadingService;
            _config = config;

            infrastructureServices.ProjectWatcher.StateChanged += OnProjectStateChanged;
            // Writes the field rather than HasProject, so no change notification or
            // UpdateErrorMessage runs while the object is still being constructed.
            _hasProject = infrastructureServices.ProjectWatcher.State == ProjectState.SingleDocument
                         || infrastructureServices.ProjectWatcher.State == ProjectState.MultipleDocuments;

            _externalEvent = context.ExternalEvent;
            _externalHandler = context.Handler;

            // Hands DescriptionChanged to the resolved-parameter service as its callback for a
            // parameter's description inclusion being toggled.
            _resolvedService.SetIncludedInDescriptionChangedAction(DescriptionChanged);

            FilterEquipmentParameters = new ObservableCollection<FilterParameter>();
            FilterEngineParameters = new ObservableCollection<FilterParameter>();
            ResultSelectionDisplayed = new ObservableCollection<ResolvedParameter>();

            // Command parameters are ignored except for MarkParsing. It receives the parameter as
            // text, and null becomes an empty string, which OnMarkParsing returns on immediately.
            AddSelectedSymbolCommand = new RelayCommand(async _ => { await OnAddSelectedSymbolAsync(); });
            RemoveCompleteSymbolBuildCommand = new RelayCommand(OnRemoveCompleteSymbolBuild, a => true);
            LoadCommand = new RelayCommand(OnLoad);
            ResetAllFilters = new RelayCommand(async _ => await OnResetAllFilters());
            MarkParsing = new RelayCommand(
                    async obj => await OnMarkParsing(obj?.ToString() ?? string.Empty));


        }

        /// <summary>
        /// States other than the four listed leave HasProject unchanged. CanLoad is still notified
        /// and the error message recomputed in every case.
        /// </summary>
        protected void OnProjectStateChanged(ProjectState state)
        {
            switch (state)
            {
                case ProjectState.NoDocuments:
                case ProjectState.ActiveDocumentClosed:
                    HasProject = false;
                    break;
                case ProjectState.SingleDocument:
                case ProjectState.MultipleDocuments:
                    HasProject = true;
                    break;
            }
            OnPropertyChanged(nameof(CanLoad));
            UpdateErrorMessage();
        }

        /// <summary>
        /// Requires _descriptionParameterIds, which SetDataOfFilters creates. The list stays free
        /// of duplicates because an id is added only if absent and removed only if present, so
        /// including id 7 twice leaves one entry. DescriptionString is regenerated afterwards.
        /// </summary>
        protected void DescriptionChanged(int parameterId, bool isIncluded)
        {
            if (isIncluded && !_descriptionParameterIds.Contains(parameterId))
                _descriptionParameterIds.Add(parameterId);
            else if (!isIncluded && _descriptionParameterIds.Contains(parameterId))
                _descriptionParameterIds.Remove(parameterId);

            RebuildDescriptionString();
        }

        protected void SetDataOfFilters()
        {
            // Both filter sets get the same two callbacks. An option change reruns
            // UpdateSelectionResult, and a reset request runs ResetParameterWithDependencies for
            // that filter.
            ObservableCollection<FilterParameter> equipmentFilters = _filterService.BuildEquipmentFilters(
                _equipmentData,
                async (param, option) => await UpdateSelectionResult(),
                async (filterParam) => await ResetParameterWithDependencies(filterParam)
            );
            ObservableCollection<FilterParameter> engineFilters = _filterService.BuildEngineFilters(
                _equipmentData,
                async (param, option) => await UpdateSelectionResult(),
                async (filterParam) => await ResetParameterWithDependencies(filterParam)
            );

            // The existing collections are cleared and refilled instead of replaced, so anything
            // bound to these instances keeps its source.
            FilterEquipmentParameters.Clear();
            foreach (var filter in equipmentFilters)
                FilterEquipmentParameters.Add(filter);

            FilterEngineParameters.Clear();
            foreach (var filter in engineFilters)
                FilterEngineParameters.Add(filter);

            AllFilters.Clear();
            // Engine filters come first, the same order UpdateSelectionResult uses when it
            // rebuilds AllFilters.
            foreach (var filter in FilterEngineParameters.Concat(FilterEquipmentParameters))
                AllFilters.Add(filter);

            _filterService.UpdateFilterParameters(
                AllFilters,
                FilterEngineParameters.Concat(FilterEquipmentParameters)
            );

            // Every filter parameter starts included in the description again, which discards
            // toggles made earlier through DescriptionChanged.
            _descriptionParameterIds = AllFilters
                .Select(a => a.Parameter.ParameterId)
                .ToList();

            // The grouped views are created over the current collection instances and only
            // refreshed later; the filter view is created again once AllFilters has been replaced.
            if (GroupedFilterParameters?.SourceCollection != AllFilters)
            {
                // WPF keeps one default view per collection, so every binding to AllFilters that
                // uses the default view shares this grouping and sort.
                var defaultView = CollectionViewSource.GetDefaultView(AllFilters);
                GroupedFilterParameters = defaultView as ListCollectionView;
                // When the default view is not a ListCollectionView, the cast yields null and no
                // grouping or sort is set.
                if (GroupedFilterParameters != null)
                {
                    GroupedFilterParameters.GroupDescriptions.Clear();
                    GroupedFilterParameters.GroupDescriptions.Add(new ClassificatorGroupDescription());
                    GroupedFilterParameters.CustomSort = new SortComparerByClassificator();
                }
            }
            else
            {
                GroupedFilterParameters.Refresh();
            }

            // This view is created once. ResultSelectionDisplayed is only cleared and refilled in
            // this class, so refreshing the existing view is enough.
            if (GroupedParameterOptions == null)
            {
                var defaultView = CollectionViewSource.GetDefaultView(ResultSelectionDisplayed);
                GroupedParameterOptions = defaultView as ListCollectionView;
                if (GroupedParameterOptions != null)
                {
                    GroupedParameterOptions.GroupDescriptions.Clear();
                    GroupedParameterOptions.GroupDescriptions.Add(new ClassificatorGroupDescription());
                    GroupedParameterOptions.CustomSort = new SortComparerByClassificator();
                }
            }
            else
            {
                GroupedParameterOptions.Refresh();
            }
        }

        /// <summary>
        /// Central recalculation after any filter change. It returns at once while
        /// OnResetAllFilters clears filters in bulk.
        /// </summary>
        protected async Task UpdateSelectionResult()
        {
            if (_isBatchUpdate)
                return;

            var (compatibleSymbolIds, compatibleEngineIds) = _compatibleService.GetCompatibleSymbolAndEngineIds(
                _allSymbols,
                _engineOrDrives,
                FilterEquipmentParameters,
                FilterEngineParameters
            );

            // A symbol is chosen only when exactly one compatible id remains. For example, {12}
            // selects symbol 12, while {12, 15} or an empty set clears the selection.
            SelectedSymbol = compatibleSymbolIds.Count == 1
                ? _allSymbols.FirstOrDefault(a => a.Id == compatibleSymbolIds.FirstOrDefault())
                : null;

            // The same single-candidate rule applies to engines. The candidate still has to pass
            // EngineValidation before it becomes SelectedEngine.
            int? selectedEngineId = compatibleEngineIds.Count == 1
                ? compatibleEngineIds.FirstOrDefault()
                : null;

            var engineCandidate = selectedEngineId.HasValue
                ? _engineOrDrives.FirstOrDefault(a => a.Id == selectedEngineId.Value)
                : null;

            // Per-filter validation flags are cleared at the start of each pass, so flags from an
            // earlier selection do not carry over.
            foreach (var param in AllFilters)
            {
                param.HasValidationError = false;
                param.ValidationErrorMessage = string.Empty;
            }

            if (engineCandidate != null)
            {
                // If the result is InsufficientData, EngineValidation leaves SelectedEngine as it
                // was.
                EngineValidation(engineCandidate);
            }
            else
            {
                SelectedEngine = null;
            }

            // Built after SelectedSymbol and SelectedEngine are settled, because
            // BuildCompleteConfiguration passes both to the service.
            List<ResolvedParameter> completeConfig = BuildCompleteConfiguration();

            ValidationResult validationResult = ConfigurationValidator.Validate(
                _equipmentData,
                _allSymbols,
                _filterService,
                _compatibleService,
                completeConfig,
                FilterEquipmentParameters,
                FilterEngineParameters
            );

            // An invalid configuration drops the symbol and the current build. Display,
            // description, mark and option availability are still rebuilt below from
            // completeConfig, which was computed before SelectedSymbol was cleared.
            if (!validationResult.IsValid)
            {
                SelectedSymbol = null;
                ClearCurrentBuild();
                OnValidationFailed(validationResult.Errors);
            }

            RebuildResultSelectionDisplayed(completeConfig);

            RebuildDescriptionString();

            RebuildMarkString(completeConfig);

            // Runs after the mark is built and before AllFilters is recreated, using the same
            // compatible id sets that chose the symbol and engine.
            RecalculateOptionAvailability(compatibleSymbolIds, compatibleEngineIds);

            // AllFilters is replaced with a new collection rather than changed in place, with the
            // same filters; SetDataOfFilters builds GroupedFilterParameters over the new instance.
            AllFilters = new ObservableCollection<FilterParameter>(FilterEngineParameters.Concat(FilterEquipmentParameters));

            // Dependent visibility is applied to equipment filters only, after availability was
            // recalculated, and the returned collection becomes FilterEquipmentParameters.
            FilterEquipmentParameters = _filterService.UpdateDependentParametersVisibility(FilterEquipmentParameters, _equipmentData.DependentEquipmentParameters);
            // Runs last so that the visibility and enabled options computed above decide which
            // filters count as required.
            await CheckFiltersAreSelected(validationResult);
        }

        protected async Task CheckFiltersAreSelected(ValidationResult validationResult)
        {
            // A filter counts as required when it is visible and either has no options (free
            // input) or has at least one enabled option. Each required filter needs a selected
            // option or non-empty input. For example, a visible filter with all options disabled
            // is ignored, while one with input "5" passes.
            _hasEngineParametersSelected = FilterEngineParameters
            .Where(a => a.IsVisible && (!a.Options.Any() || a.Options.Any(o => o.IsEnabled)))
            .All(a => a.SelectedOption != null || !string.IsNullOrEmpty(a.UserInput));

            _hasEquipmentParametersSelected = FilterEquipmentParameters
            .Where(a => a.IsVisible && (!a.Options.Any() || a.Options.Any(o => o.IsEnabled)))
            .All(a => a.SelectedOption != null || !string.IsNullOrEmpty(a.UserInput));

            // A mark containing "[---]" also blocks selection, as do missing parameters and a
            // failed validation.
            bool hasParametersSelected = _hasEngineParametersSelected && _hasEquipmentParametersSelected && validationResult.IsValid && !MarkingString.Contains("[---]");

            // The server is asked only when every local check passed, and its answer becomes the
            // final flag. If Equipment is null, a null component name is sent.
            if (hasParametersSelected) hasParametersSelected = await _httpProvider.GetVerifyForMark( _equipment?.ComponentName, MarkingString);

            HasParametersSelected = hasParametersSelected;
        }

        protected void EngineValidation(EngineOrDriveDto engineCandidate)
        {
            // Resolves equipment filters followed by engine filters, then checks the candidate
            // engine against the rules with those values.
            var allResolved = _resolvedService.GetResolvedEquipmentParameters(FilterEquipmentParameters.Concat(FilterEngineParameters)).ToList();
            EngineValidationResult engineValidationResult = _compatibleService.EngineSatisfiesRules(allResolved, engineCandidate);
            switch (engineValidationResult.Status)
            {
                case EngineValidationStatus.Invalid:
                    SelectedEngine = null;
                    OnEngineValidationInvalid(engineValidationResult.Messages);
                    break;
                case EngineValidationStatus.InsufficientData:
                    OnEngineValidationInsufficientData(engineValidationResult.MissingParameterIds);
                    break;
                case EngineValidationStatus.Valid:
                    SelectedEngine = engineCandidate;
                    break;
            }
        }

        /// <summary>
        /// Order matters here. The equipment pass returns rules that the engine pass consumes.
        /// Unselected filters are then checked against conforming data for SelectedSymbol.
        /// Auto-selection runs last, with _skipAutoSelection passed through.
        /// </summary>
        protected void RecalculateOptionAvailability(HashSet<int> compatibleSymbolIds, HashSet<int> compatibleEngineIds)
        {
            List<ResolvedParameter> equipmentParameters = _resolvedService.GetResolvedEquipmentParameters(FilterEquipmentParameters);
            SymbolDto symbolCandidate = _compatibleService.GetSingleCompatibleSymbol(_allSymbols, FilterEquipmentParameters, FilterEngineParameters);

            // False when the equipment has no symbol list or an empty one.
            bool hasSymbols = _equipmentData.Symbols?.Any() == true;
            var rules = _filterService.HandlingEquipmentFilters(_equipmentData, FilterEquipmentParameters, equipmentParameters, compatibleSymbolIds, symbolCandidate, hasSymbols);
            _filterService.HandlingEngineFilters(equipmentParameters, compatibleEngineIds, rules, _engineOrDrives, FilterEngineParameters);
            _filterService.CheckingUnselectedFiltersByConforming(_equipmentData, SelectedSymbol, AllFilters);
            _filterService.AutoSelecting(AllFilters, _skipAutoSelection);
        }

        /// <summary>
        /// Clears the given parameter and its direct dependents, then recalculates once. A null
        /// parameter does nothing.
        /// </summary>
        protected async Task ResetParameterWithDependencies(FilterParameter parameter)
        {
            if (parameter == null) return;

            _skipAutoSelection = true;

            try
            {
                // Собираем зависимые параметры
                var dependentParams = new HashSet<FilterParameter>();
                foreach (var otherParam in AllFilters)
                {
                    // A filter depends on the reset one when its blocked-by list, or any option's
                    // engine-rule list, contains the reset parameter's id. A missing Parameter is
                    // looked up as id 0. For example, resetting id 4 collects a filter blocked by
                    // {4} but not one blocked by {9}. Dependents of dependents are not collected.
                    if (otherParam != parameter &&
                        (otherParam.BlockedByParameterIds.Contains(parameter.Parameter?.ParameterId ?? 0) ||
                         otherParam.Options.SelectMany(a => a.BlockedByEngineRules)
                             .Contains(parameter.Parameter?.ParameterId ?? 0)))
                    {
                        dependentParams.Add(otherParam);
                    }
                }

                // Сбрасываем все зависимые параметры
                foreach (var dep in dependentParams)
                {
                    // Dependents lose their selection and all of their blocks, not only those tied
                    // to the reset parameter.
                    dep.SelectedOption = null;
                    dep.BlockedByParameterIds.Clear();
                    foreach (var option in dep.Options)
                    {
                        option.BlockedByEngineRules.Clear();
                    }
                }

                // Сбрасываем текущий параметр
                parameter.SelectedOption = null;
                parameter.BlockedByParameterIds.Clear();
                foreach (var option in parameter.Options)
                {
                    option.BlockedByEngineRules.Clear();
                }
                // ОДИН раз вызываем пересчёт
                await UpdateSelectionResult();
            }
            finally
            {
                _skipAutoSelection = false;
            }
        }

        /// <summary>
        /// While _isBatchUpdate is true, any UpdateSelectionResult triggered by clearing the
        /// filters returns at once. The flag is lowered before the single explicit recalculation so
        /// that one runs. Unlike a single reset, this re-enables every option and clears user input
        /// and validation flags.
        /// </summary>
        protected async Task OnResetAllFilters()
        {
            _isBatchUpdate = true;

            foreach (var filter in AllFilters)
            {
                filter.BlockedByParameterIds?.Clear();
                foreach (var option in filter.Options)
                {
                    option.IsEnabled = true;
                }
                filter.SelectedOption = null;
                filter.UserInput = null;
                filter.HasValidationError = false;
                filter.ValidationErrorMessage = string.Empty;
            }

            // Clears the selection and any current build before the recalculation, so the next
            // pass starts from an empty choice.
            SelectedEngine = null;
            SelectedSymbol = null;
            ClearCurrentBuild();

            _isBatchUpdate = false;
            await UpdateSelectionResult();
            OnPropertyChanged(nameof(AllFilters));
            UpdateErrorMessage();
        }

        protected async Task LoadFamiliesAsync(int equipmentId)
        {
            // HasFamilies and CanLoad are computed from _families, so their changes are raised by
            // hand after the fetch.
            _families = await _httpProvider.GetFamiliesByEquipmentIdAsync(equipmentId);
            OnPropertyChanged(nameof(HasFamilies));
            OnPropertyChanged(nameof(CanLoad));
            UpdateErrorMessage();
        }

        /// <summary>
        /// Only configures and raises the external event; the actual loading happens later, when
        /// Revit runs the handler. IsLoading is switched off by whichever callback fires, or by the
        /// catch block below if configuring or raising throws.
        /// </summary>
        protected void OnLoad()
        {

            try
            {
                _loadingService.IsLoading = true;
                Task.Delay(TimeSpan.FromSeconds(2));
                _logger.Write(null, ErrorHandlingStrategy.LogOnly, LogEventLevel.Information, "Starting loading families in project");
                // _equipment.Id is read here, so Equipment must be set before the load command
                // runs.
                _externalHandler.Configure(
                    _equipment.Id,
                    GetExternalEventPayload(), // ← вызываем метод дочернего класса
                    result =>
                    {
                        OnLoadComplete(result);
                        _loadingService.IsLoading = false;
                    },
                    ex =>
                    {
                        _logger.Write(ex, ErrorHandlingStrategy.ShowDialog, LogEventLevel.Error, "");
                        _loadingService.IsLoading = false;
                    }
                );
                _externalEvent.Raise();
            }
            catch (Exception ex)
            {
                _logger.Write(ex, ErrorHandlingStrategy.ShowDialog, LogEventLevel.Information, $"Произошла ошибка: {ex.Message}");
                _loadingService.IsLoading = false;
            }
        }

        /// <summary>
        /// Runs from the success callback before IsLoading is cleared. OnLoadCompleteCore runs
        /// whether or not project info was present.
        /// </summary>
        protected void OnLoadComplete(ResultsOfLoading resultOfLoading)
        {
            // Если есть информация о проекте, отправляем её на сервер
            if (resultOfLoading.ProjectInfo != null)
            {
                // Устанавливаем данные пользователя
                resultOfLoading.ProjectInfo.UserGuid = _config.PluginUserGuid;
                
                // Установка информации о компьютере пользователя
                try
                {
                    // A failure to read hardware info is logged as a warning and does not stop the
                    // report.
                    resultOfLoading.ProjectInfo.SystemInfo = HardWareInfo.Get(); 
                }
                catch (Exception e)
                {
                    _logger.Write(e, ErrorHandlingStrategy.LogOnly, LogEventLevel.Warning, "HardWareInfo failed");
                }                

                // Отправляем информацию в фоновом потоке и дожидаемся завершения
                Task.Run(() =>
                {
                    // The project-info request runs on a thread-pool task, and the calling thread
                    // blocks until it finishes before OnLoadCompleteCore runs.
                    _httpProvider.IncreaseProjectInfo(Equipment.Id, 1, resultOfLoading.ProjectInfo)
                        .GetAwaiter().GetResult();
                    return Task.CompletedTask;
                }).GetAwaiter().GetResult();
            }
            
            OnLoadCompleteCore(resultOfLoading);
        }

        protected async Task OnAddSelectedSymbolAsync()
        {
            // A duplicate is detected by the current marking string. It is only logged, so the
            // user gets no dialog.
            if (IsDuplicateBuild(MarkingString))
            {
                _logger.Write(null, ErrorHandlingStrategy.LogOnly, LogEventLevel.Information, $"Типоразмер {MarkingString} уже добавлен.");
                return;
            }

            // These are the flags from the last CheckFiltersAreSelected pass.
            if (_hasEngineParametersSelected && _hasEquipmentParametersSelected)
            {
                if (ShouldCreateNewBuild())
                {
                    List<ResolvedParameter> completeConfig = BuildCompleteConfiguration();

                    // Compatible families are resolved from the configuration before the general
                    // parameters are appended to it.
                    var compatibleFamilies = _compatibleService.GetCompatibleFamilies(_config.ClientName, completeConfig, _families, _equipment);

                    // Добавление общих параметров
                    foreach (var param in _generalParameters)
                    {
                        // Each general parameter takes the text its Relation names: the built
                        // description, the mark, or one of the equipment's names. Relations
                        // outside these six add nothing.
                        switch (param.Relation)
                        {
                            case ParamRelation.ForDescription:
                                completeConfig.Add(_resolvedService.GetResolvedForGeneralParameter(param, DescriptionString)); break;
                            case ParamRelation.ForMark:
                                completeConfig.Add(_resolvedService.GetResolvedForGeneralParameter(param, MarkingString)); break;
                            case ParamRelation.ForComponent:
                                completeConfig.Add(_resolvedService.GetResolvedForGeneralParameter(param, _equipment.ComponentName)); break;
                            case ParamRelation.ForComponentType:
                                completeConfig.Add(_resolvedService.GetResolvedForGeneralParameter(param, _equipment.ComponentTypeName)); break;
                            case ParamRelation.ForIfcExportAs:
                                completeConfig.Add(_resolvedService.GetResolvedForGeneralParameter(param, _equipment.IfcClassName)); break;
                            case ParamRelation.ForIfcExportType:
                                completeConfig.Add(_resolvedService.GetResolvedForGeneralParameter(param, _equipment.IfcTypeName)); break;
                        }
                    }

                    // The build records the current SelectedEngine and SelectedSymbol, and either
                    // can be null when more than one candidate remains.
                    CompleteSymbolBuild completeSymbolBuild = new CompleteSymbolBuild()
                    {
                        EquipmentId = _equipment.Id,
                        EngineOrDrive = SelectedEngine, 
                        Symbol = SelectedSymbol, 
                        Parameters = completeConfig,
                        Mark = MarkingString,
                        Families = compatibleFamilies,
                    };
                    
                    _logger.Write(null, ErrorHandlingStrategy.LogOnly, LogEventLevel.Information, $"Adding {completeSymbolBuild.Mark} to complete symbol build list");
                    SetCurrentBuild(completeSymbolBuild);
                }
                 // Called whenever both flags are set, even if no build was created because one
                 // already existed.
                 OnSymbolAdded();
            }
        }

        protected async Task OnMarkParsing(string inputText)
        {
            // Blank input or an already added mark returns before the loading indicator is raised.
            if (string.IsNullOrWhiteSpace(inputText) || IsDuplicateBuild(inputText))
                return;

            _loadingService.IsLoading = true;

            // Equipment must be set, since its Id forms the request.
            var request = new MarkParsingRequest { EquipmentId = Equipment.Id, Mark = inputText };
            var response = await _httpProvider.MarkParsing(request);

            if (response != null && response.IsValid)
            {
                try
                {
                    // Обработка результата парсинга
                    var resolvedEquipmentParameter = response.EquipmentParameters.Select(a => new ResolvedParameter(a));
                    var resolvedEngineParameter = response.EngineParameters.Select(a => new ResolvedParameter(a) { IsEngineOwner = true });
                    var resolvedParametersFromService = resolvedEquipmentParameter.Concat(resolvedEngineParameter).ToList();

                    var compatibleFamilies = _compatibleService.GetCompatibleFamilies(_config.ClientName, resolvedParametersFromService, _families, _equipment);

                    CompleteSymbolBuild completeSymbolBuild = new CompleteSymbolBuild()
                    {
                        EquipmentId = _equipment.Id,
                        EngineOrDrive = response.SelectedEngine,
                        Symbol = response.SelectedSymbol,
                        Parameters = resolvedParametersFromService,
                        Mark = response.OriginalMark,
                        Families = compatibleFamilies,
                    };
                    
                    SetCurrentBuild(completeSymbolBuild);
                    _logger.Write(null, ErrorHandlingStrategy.LogOnly, LogEventLevel.Information, $"Adding {completeSymbolBuild.Mark} to complete symbol build list");

                    OnMarkParsingSuccess(completeSymbolBuild, resolvedParametersFromService);
                }
                catch (Exception ex)
                {
                    _logger.Write(ex, ErrorHandlingStrategy.ShowDialog, LogEventLevel.Warning, $"Не удалось добавить {inputText} к загрузке.");
                    // A failure while building shows a dialog and clears HasParametersSelected,
                    // just like an invalid response.
                    HasParametersSelected = false;
                }
            }
            else
            {
                _logger.Write(null, ErrorHandlingStrategy.ShowDialog, LogEventLevel.Warning, $"Не удалось добавить {inputText} к загрузке.\n{response?.Error}\n{response?.Issues}");
                HasParametersSelected = false;
            }

            // Reached on both paths, because exceptions inside the build step are caught above.
            _loadingService.IsLoading = false;
        }

        protected List<ResolvedParameter> BuildCompleteConfiguration()
        {
            // The result depends on SelectedSymbol and SelectedEngine at the moment of the call,
            // which is why UpdateSelectionResult settles both first.
            return _resolvedService.BuildCompleteConfiguration(
                filterEquipmentParameters: FilterEquipmentParameters,
                filterEngineParameters: FilterEngineParameters,
                conformingParameters: _equipmentData.ConformingEquipmentParameterOptions,
                equipmentParameterOptions: _equipmentData.EquipmentParameterOptions,
                rules: _equipmentsEnginesRules,
                selectedSymbol: SelectedSymbol,
                singleEngine: SelectedEngine,
                equipmentData: _equipmentData,
                compatibleService: _compatibleService
            );
        }

        protected void RebuildResultSelectionDisplayed(List<ResolvedParameter> completeConfig)
        {
            // Перестройка ResultSelectionDisplayed (общая часть)
            ResultSelectionDisplayed?.Clear();
            foreach (ResolvedParameter parameter in completeConfig)
            {
                // Skips parameters with nothing to show. These are user-entered ones without a
                // numeric value, non-entered ones that are empty or have neither option name nor
                // alias, and any whose alias is the text "null". Because && binds tighter than ||,
                // the first line reads (IsUserEntering && no value) || (!IsUserEntering &&
                // IsEmpty).
                if (parameter.IsUserEntering && !parameter.UserInputNumeric.HasValue || !parameter.IsUserEntering && parameter.IsEmpty ||
                    (!parameter.IsUserEntering && string.IsNullOrEmpty(parameter.OptionName) && string.IsNullOrEmpty(parameter.OptionAlias))
                     || parameter.OptionAlias == "null")
                {
                    continue;
                }

                // Sets the flag in one direction only, so parameters whose id is absent keep
                // whatever flag they already carry.
                if (_descriptionParameterIds.Contains(parameter.ParameterId))
                    parameter.IsIncludedInDescription = true;

                ResultSelectionDisplayed.Add(parameter);
            }
        }

        protected void RebuildDescriptionString()
        {
            // Перестройка строки описания (общая часть)
            DescriptionString = _generalParameterValueBuilderService.BuildDescriptionString(
                Equipment,
                ResultSelectionDisplayed.Where(a => a.IsIncludedInDescription)
            );
        }

        protected void RebuildMarkString(List<ResolvedParameter> completeConfig)
        {
            // Перестройка маркировки
            try
            {
                MarkingString = _generalParameterValueBuilderService.BuildMarkingString(
                    _equipmentData,
                    completeConfig
                );
            }
            catch (Exception ex)
            {
                // A builder exception becomes the mark text itself, so the mark never keeps an old
                // value. CheckFiltersAreSelected then inspects this text and sends it for
                // verification.
                MarkingString = $"Ошибка формирования маркировки: {ex.Message}";
            }
        }

        /// Обновляет сообщение об ошибке на основе текущего состояния
        protected void UpdateErrorMessage()
        {
            // Приоритет 1: Семейства отсутствуют для этого оборудования
            if (!HasFamilies)
            {
                ErrorMessage = "На данный момент семейства для этого оборудования отсутствуют.";
            }
            // Приоритет 2: Нет настроенных типоразмеров для загрузки
            else if (!HasAnyBuild())
            {
                ErrorMessage = string.Empty;
            }
            // Приоритет 3: Есть типоразмеры для загрузки
            else
            {
                // 3a: Семейства доступны для загрузки
                if (CanLoad)
                {
                    ErrorMessage = string.Empty;
                }
                // 3b: Нет проекта
                else if (!HasProject)
                {
                    // For example, with families loaded, one build and no project open, CanLoad is
                    // false and HasProject is false, so this message is chosen.
                    ErrorMessage = "Для загрузки требуется открыть проект.";
                }
                // 3c: Нет семейств для типоразмеров
                else if (!HasFamiliesOfCompleteSymbolBuilds)
                {
                    ErrorMessage = "На данный момент для выбранного типоразмера семейство отсутствует.";
                }
                else
                {
                    ErrorMessage = string.Empty;
                }
            }
        }
    }
}
