using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using RevitPluginCore.Models;
using RevitPluginCore.Models.Dto;
using RevitPluginCore.Models.Filters;

namespace EquipmentSelectionCore.Services.Filter.Interfaces
{
    /// <summary>
    /// Строит фильтры подбора и пересчитывает доступность их опций
    /// </summary>
    public interface IFilterService
    {
        /// <summary>
        /// Фильтры оборудования из опций-фильтров; каждая опция знает символы, которые её предлагают
        /// </summary>
        ObservableCollection<FilterParameter> BuildEquipmentFilters(EquipmentDataDto equipmentData,
            Action<FilterParameter, FilterOption> optionChanged, Action<FilterParameter> resetRequested);

        /// <summary>
        /// Фильтры двигателя/привода из параметров двигателей; каждая опция знает свои двигатели
        /// </summary>
        ObservableCollection<FilterParameter> BuildEngineFilters(EquipmentDataDto equipmentData,
            Action<FilterParameter, FilterOption> optionChanged, Action<FilterParameter> resetRequested);

        /// <summary>
        /// Заменяет содержимое коллекции переданными фильтрами
        /// </summary>
        void UpdateFilterParameters(ObservableCollection<FilterParameter> target, IEnumerable<FilterParameter> filters);

        /// <summary>
        /// Зависимый параметр виден, только когда у главного параметра выбрана нужная опция
        /// </summary>
        ObservableCollection<FilterParameter> UpdateDependentParametersVisibility(ObservableCollection<FilterParameter> filters,
            List<DependentEquipmentParameterDto> dependentParameters);

        /// <summary>
        /// Доступность опций оборудования по совместимым символам, диапазоны вводимых значений по
        /// правилам двигателей; возвращает правила двигателей, не противоречащие выбору
        /// </summary>
        List<EngineOrDriveRuleDto> HandlingEquipmentFilters(EquipmentDataDto equipmentData, ObservableCollection<FilterParameter> filters,
            List<ResolvedParameter> equipmentParameters, HashSet<int> compatibleSymbolIds, SymbolDto symbolCandidate, bool hasSymbols);

        /// <summary>
        /// Доступность опций двигателя по совместимым двигателям, чьи правила не противоречат выбору
        /// </summary>
        void HandlingEngineFilters(List<ResolvedParameter> equipmentParameters, HashSet<int> compatibleEngineIds,
            List<EngineOrDriveRuleDto> rules, List<EngineOrDriveDto> engineOrDrives, ObservableCollection<FilterParameter> filters);

        /// <summary>
        /// В невыбранном фильтре остаётся доступной только опция, которую задаёт соответствие выбранной опции
        /// </summary>
        void CheckingUnselectedFiltersByConforming(EquipmentDataDto equipmentData, SymbolDto selectedSymbol, IEnumerable<FilterParameter> filters);

        /// <summary>
        /// Выбирает единственную доступную опцию фильтра, если выбор не пропускается
        /// </summary>
        void AutoSelecting(IEnumerable<FilterParameter> filters, bool skipAutoSelection);
    }
}
