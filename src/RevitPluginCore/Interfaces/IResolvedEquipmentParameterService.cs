/*
 * Declares how filter parameters become ResolvedParameter lists, either one general parameter with
 * a value at a time or as a complete configuration built from equipment and engine filters,
 * conformity data, options, rules, the selected symbol and a single engine.
 */
using RevitPluginCore.Models;
using RevitPluginCore.Models.Common;
using RevitPluginCore.Models.Dto;
using RevitPluginCore.Models.Filters;
using System;
using System.Collections.Generic;

namespace RevitPluginCore.Interfaces
{
    public interface IResolvedEquipmentParameterService
    {
        /// <summary>
        /// The callback receives an int and a bool.
        /// </summary>
        void SetIncludedInDescriptionChangedAction(Action<int, bool> callBack);
        List<ResolvedParameter> GetResolvedEquipmentParameters(IEnumerable<FilterParameter> source);
        ResolvedParameter GetResolvedForGeneralParameter(
            ParameterOptionDto parameter, 
            string value);
        /// <summary>
        /// The compatibility service is passed in on each call, not held by the implementation.
        /// </summary>
        List<ResolvedParameter> BuildCompleteConfiguration(
            IEnumerable<FilterParameter> filterEquipmentParameters,
            IEnumerable<FilterParameter> filterEngineParameters,
            IEnumerable<EquipmentParameterOptionConformityDto> conformingParameters,
            IEnumerable<EquipmentParameterOptionDto> equipmentParameterOptions,
            IEnumerable<EquipmentEngineOrDriveParametersRuleDto> rules,
            SymbolDto selectedSymbol,
            EngineOrDriveDto singleEngine,
            EquipmentDataDto equipmentData,
            ICompatibleElementService compatibleService);
    }
}
