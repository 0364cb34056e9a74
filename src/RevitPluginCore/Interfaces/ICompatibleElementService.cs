using RevitPluginCore.Models;
using RevitPluginCore.Models.Dto;
using RevitPluginCore.Models.Filters;
using System.Collections.Generic;

namespace RevitPluginCore.Interfaces
{
    /// <summary>
    /// Narrows catalogue symbols, engines and families down to those that match the selected
    /// equipment and engine filter parameters.
    /// </summary>
    public interface ICompatibleElementService
    {
        /// <summary>
        /// Определяет совместимые ID символов и ID двигателей по набору фильтров.
        /// Возвращает два множества: ID совместимых контакторов и ID совместимых двигателей.
        /// Пустое множество = нет совместимых элементов
        /// </summary>
        /// <param name="symbols">Список символов Revit</param>
        /// <param name="allEngines">Все двигатели/приводы</param>
        /// <param name="filterEquipmentParameters">Выбранные параметры контактора</param>
        /// <param name="filterEngineParameters">Выбранные параметры двигателя</param>
        (HashSet<int> compatibleSymbolIds, HashSet<int> compatibleEngineIds) GetCompatibleSymbolAndEngineIds(
            List<SymbolDto> symbols,
            List<EngineOrDriveDto> allEngines,
            IEnumerable<FilterParameter> filterEquipmentParameters,
            IEnumerable<FilterParameter> filterEngineParameters
        );
        /// <summary>
        /// Returns one symbol chosen by both filter sets. Unlike GetCompatibleSymbolAndEngineIds,
        /// it takes no engine list.
        /// </summary>
        SymbolDto GetSingleCompatibleSymbol(
            List<SymbolDto> symbols,
            IEnumerable<FilterParameter> filterEquipmentParameters,
            IEnumerable<FilterParameter> filterEngineParameters
        );

        List<FamilyDto> GetCompatibleFamilies(
            string pluginType,
            List<ResolvedParameter> resolvedParameters,
            List<FamilyDto> families,
            EquipmentDto equipment
        );

        /// <summary>
        /// Engine-only counterpart of GetCompatibleSymbolAndEngineIds. It returns just the set of
        /// engine ids.
        /// </summary>
        HashSet<int> GetCompatibleEngineIds(
            List<EngineOrDriveDto> engineOrDrives,
            IEnumerable<FilterParameter> filterEngineParameters
        );

        /// <summary>
        /// Checks one engine against the resolved equipment parameters. The outcome is reported as
        /// an EngineValidationStatus.
        /// </summary>
        Models.Common.EngineValidationResult EngineSatisfiesRules(
            List<ResolvedParameter> resolvedEquipment,
            EngineOrDriveDto engine
        );
    }
}
