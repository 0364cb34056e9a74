/*
 * Loads the equipment list over HTTP and turns it into categories of unique components for the
 * page to bind to. Selecting a component navigates on with that component's equipment. LoadData
 * groups the records by category, ordered by priority and then by name. Inside each category it
 * folds records that share a component id, name and description into one ComponentItem, and
 * fetches that item's image through the image cache. The constructor raises the shared loading
 * flag and starts the first load, and LoadData always clears the flag when it ends.
 * OnComponentItemSelected reads the Equipments collection that LoadData fills.
 */
using EquipmentSelection.Symerel.Models;
using RevitPluginCore.Commands;
using RevitPluginCore.Models;
using RevitPluginCore.Models.Common;
using RevitPluginCore.Models.Dto;
using RevitPluginCore.Services.Http.Interfaces;
using RevitPluginCore.Services.WPF.Interfaces;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Serilog.Events;

namespace EquipmentSelection.Symerel.ViewModels
{
    /// <summary>
    /// Page view model that builds Categories from the Equipments records and hands the filtered
    /// records of a chosen component to the next page.
    /// </summary>
    public class ComponentsPageViewModel : BaseViewModel
    {
        private readonly IHttpProvider _httpProvider;
        private readonly INavigationService _navigationService;
        private readonly IImageCacheService _imageCacheService;
        private readonly ILoadingService _loadingService;
        private readonly ILogService _logger;

        /// <summary>
        /// Holds the raw records from the last load that returned a list, and
        /// OnComponentItemSelected filters this collection.
        /// </summary>
        public ObservableCollection<EquipmentDto> Equipments { get; set; }
        public ObservableCollection<CategoryWithComponents> Categories { get; } = new ObservableCollection<CategoryWithComponents>();
        public ICommand LoadCommand { get; }
        public ICommand ComponentItemSelectedCommand { get; }

        private string _textOverlay;
        public string TextOverlay
        {
            get => _textOverlay;
            set
            {
                _textOverlay = value;
                OnPropertyChanged(nameof(TextOverlay));
            }
        }

        public ComponentsPageViewModel(
            IHttpProvider httpProvider,
            INavigationService navigationService,
            IImageCacheService imageCacheService,
            ILoadingService loadingService,
            ILogService logger)
        {
            _loadingService = loadingService;
            _logger = logger;
            _loadingService.IsLoading = true;
            _httpProvider = httpProvider;
            _navigationService = navigationService;
            _imageCacheService = imageCacheService;

            // Running LoadCommand repeats the whole load, and Categories is cleared before it is
            // rebuilt, so repeated runs do not add duplicates.
            LoadCommand = new RelayCommand(LoadData);
            ComponentItemSelectedCommand = new RelayCommand(OnComponentItemSelected);

                TextOverlay = "← Выберите категорию оборудования";

            // Because LoadData is async void, the constructor returns at its first await without
            // waiting for the data.
            LoadData();
        }

        /// <summary>
        /// Per-image failures are logged as warnings and do not stop the load, while any other
        /// failure shows a dialog.
        /// </summary>
        private async void LoadData()
        {
            try
            {
                _loadingService.IsLoading = true;
                var equipmentsDto = await _httpProvider.GetEquipmentsAsync();

                // If no list comes back, Equipments and Categories keep their previous contents.
                if (equipmentsDto != null)
                {
                    Equipments = new ObservableCollection<EquipmentDto>(equipmentsDto);

                    // Группируем по категориям с учётом приоритета
                    var groupedByCategory = Equipments
                        .GroupBy(e => new { e.CategoryId, e.CategoryName, e.CategoryPriority })
                        .OrderBy(g => g.Key.CategoryPriority)
                        .ThenBy(g => g.Key.CategoryName);

                    // Categories are added one at a time after this point, so a failure partway
                    // leaves only the categories finished so far in the collection.
                    Categories.Clear();

                    foreach (var categoryGroup in groupedByCategory)
                    {
                        var category = new CategoryWithComponents
                        {
                            CategoryId = categoryGroup.Key.CategoryId,
                            CategoryName = categoryGroup.Key.CategoryName,
                            Priority = categoryGroup.Key.CategoryPriority
                        };

                        // Уникальные компоненты внутри категории
                        var uniqueComponents = categoryGroup
                            .GroupBy(e => new { e.ComponentId, e.ComponentName, e.ComponentDescription })
                            .Select(g => g.FirstOrDefault(x => x.ImageId > 0) ?? g.First());

                        // Example: two records for component 5 have the same name and description,
                        // one with ImageId 0 and one with ImageId 12. They become one item built
                        // from the second record. A different description under the same id would
                        // give a separate item.
                        foreach (var equipment in uniqueComponents)
                        {
                            var component = new ComponentItem
                            {
                                CategoryId = equipment.CategoryId,
                                ComponentId = equipment.ComponentId,
                                ComponentName = equipment.ComponentName,
                                ComponentDescription = equipment.ComponentDescription
                            };

                            // Records with no positive ImageId get no image lookup, and their
                            // component has no image.
                            if (equipment.ImageId > 0)
                            {
                                try
                                {
                                    component.Image = await _imageCacheService.GetImageAsync(equipment.ImageId);
                                }
                                catch (System.Exception ex)
                                {
                                    _logger.Write(ex, ErrorHandlingStrategy.LogOnly, LogEventLevel.Warning, "");
                                }
                            }

                            // The component is added whether or not its image loaded.
                            category.Components.Add(component);
                        }

                        Categories.Add(category);
                    }
                }
            }
            catch (System.Exception ex)
            {
                _logger.Write(ex, ErrorHandlingStrategy.ShowDialog, LogEventLevel.Error, "");
            }
            finally
            {
                _loadingService.IsLoading = false;
            }
        }

        private void OnComponentItemSelected(object param)
        {
            // Any parameter that is not a ComponentItem is ignored.
            if (!(param is ComponentItem item)) return;

            // Отфильтровать оригинальные EquipmentDto по категории и компоненту
            var filteredEquipments = Equipments
                .Where(a => a.CategoryId == item.CategoryId
                            && a.ComponentId == item.ComponentId)
                .Select(a => new EquipmentDto(a, _imageCacheService, _logger));

            _navigationService.NavigateTo<EquipmentSymbolsPageViewModel>(filteredEquipments);
        }
    }

}
