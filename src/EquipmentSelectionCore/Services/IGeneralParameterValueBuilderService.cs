using System.Collections.Generic;
using RevitPluginCore.Models;
using RevitPluginCore.Models.Dto;

namespace EquipmentSelectionCore.Services
{
    /// <summary>
    /// Строит маркировку и описание выбранного типоисполнения
    /// </summary>
    public interface IGeneralParameterValueBuilderService
    {
        /// <summary>
        /// Позиции маркировки по порядку; позиция без значения даёт "[---]"
        /// </summary>
        string BuildMarkingString(EquipmentDataDto equipmentData, List<ResolvedParameter> configuration);

        /// <summary>
        /// Описание из параметров, включённых в описание
        /// </summary>
        string BuildDescriptionString(EquipmentDto equipment, IEnumerable<ResolvedParameter> parameters);
    }
}
