using System.Collections.Generic;

namespace RevitPluginCore.Models.Dto
{
    /// <summary>
    /// Типоисполнение оборудования
    /// </summary>
    public class SymbolDto
    {
        public int Id { get; set; }
        public string Name { get; set; }

        /// <summary>
        /// Двигатель/привод типоисполнения (null, если нет)
        /// </summary>
        public EngineOrDriveDto EngineOrDrive { get; set; }

        public List<EquipmentParameterOptionDto> EquipmentParameterOptions { get; set; } = new List<EquipmentParameterOptionDto>();
        public List<SymbolParameterOptionConformityDto> ConformingEquipmentParameterOptions { get; set; } = new List<SymbolParameterOptionConformityDto>();
    }
}
