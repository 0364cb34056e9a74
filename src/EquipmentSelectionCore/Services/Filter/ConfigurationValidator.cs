/*
 * Checks an assembled configuration in three independent passes and collects every error found
 * rather than stopping at the first. The first pass covers typed values and also flags the
 * offending filters. The second looks for parameters resolved to more than one option. The third
 * asks CompatibleElementService whether any symbol still fits.
 */
using System.Collections.Generic;
using System.Linq;
using EquipmentSelectionCore.Models.Common;
using EquipmentSelectionCore.Services.Filter.Interfaces;
using RevitPluginCore.Interfaces;
using RevitPluginCore.Models;
using RevitPluginCore.Models.Dto;
using RevitPluginCore.Models.Filters;

namespace EquipmentSelectionCore.Services.Filter
{
    /// <summary>
    /// Проверяет собранную конфигурацию: вводимые значения, противоречия параметров, наличие типоразмера
    /// </summary>
    internal static class ConfigurationValidator
    {
        public static ValidationResult Validate(
            EquipmentDataDto equipmentData,
            List<SymbolDto> allSymbols,
            IFilterService filterService,
            ICompatibleElementService compatibleService,
            List<ResolvedParameter> completeConfig,
            IEnumerable<FilterParameter> filterEquipmentParameters,
            IEnumerable<FilterParameter> filterEngineParameters)
        {
            // A new result with no errors is valid, so an error-free pass needs no further
            // handling.
            var result = new ValidationResult();

            // A typed value must be a whole number inside the range the engine rules set.
            foreach (var filter in filterEquipmentParameters.Concat(filterEngineParameters)
                         .Where(f => f.IsVisible && f.IsUserEntering && !string.IsNullOrEmpty(f.UserInput)))
            {
                string error = null;
                // Range checking happens only after a successful whole-number parse.
                if (!int.TryParse(filter.UserInput, out var value))
                    error = $"«{filter.Parameter.ParameterName}»: введите целое число";
                else if ((filter.MinValue != 0 || filter.MaxValue != 0) && (value < filter.MinValue || value > filter.MaxValue))
                    error = $"«{filter.Parameter.ParameterName}»: значение вне диапазона {filter.MinValue}–{filter.MaxValue}";

                // Only filters with an error are marked here. Filters that pass are not touched.
                if (error == null) continue;
                filter.HasValidationError = true;
                filter.ValidationErrorMessage = error;
                result.Errors.Add(error);
            }

            // Conformities and engine rules may imply an option other than the one selected.
            foreach (var group in completeConfig.Where(p => !p.IsUserEntering).GroupBy(p => (p.ParameterId, p.IsEngineOwner))
                         .Where(g => g.Select(p => p.OptionId).Distinct().Count() > 1))
            {
                // Example: a parameter resolved to options "A" and "B" yields one error naming "A
                // / B".
                result.Errors.Add($"«{group.First().ParameterName}»: противоречивые значения {string.Join(" / ", group.Select(p => p.OptionName).Distinct())}");
            }

            // Equipment without symbols skips this check, because there is then no symbol to look
            // for.
            if (allSymbols.Any() && compatibleService.GetCompatibleSymbolAndEngineIds(allSymbols, equipmentData.EngineOrDrives,
                    filterEquipmentParameters, filterEngineParameters).compatibleSymbolIds.Count == 0)
            {
                result.Errors.Add("Нет типоразмера, подходящего под выбранные параметры");
            }

            return result;
        }
    }
}
