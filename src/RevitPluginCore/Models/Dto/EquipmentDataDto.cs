/*
 * Carries one equipment's configuration as lists of type variants, engines or drives, parameter
 * options, option conformities, dependent parameters and mark items. Every list except Symbols
 * starts empty, so a JSON payload that omits one of them still leaves an empty list rather than
 * null.
 */
using System.Collections.Generic;

namespace RevitPluginCore.Models.Dto
{
    /// <summary>
    /// Конфигурация оборудования
    /// </summary>
    public class EquipmentDataDto
    {
        /// <summary>
        /// Заполняется клиентом после загрузки типоисполнений
        /// </summary>
        public List<SymbolDto> Symbols { get; set; }
        public List<EngineOrDriveDto> EngineOrDrives { get; set; } = new List<EngineOrDriveDto>();
        public List<EquipmentParameterOptionDto> EquipmentParameterOptions { get; set; } = new List<EquipmentParameterOptionDto>();
        public List<EquipmentParameterOptionConformityDto> ConformingEquipmentParameterOptions { get; set; } = new List<EquipmentParameterOptionConformityDto>();
        public List<DependentEquipmentParameterDto> DependentEquipmentParameters { get; set; } = new List<DependentEquipmentParameterDto>();
        public List<MarkItemDto> EquipmentMarkItems { get; set; } = new List<MarkItemDto>();
    }
}
