namespace RevitPluginCore.Models.Dto
{
    /// <summary>
    /// Соответствие опций оборудования: выбранная опция влечёт соответствующую
    /// </summary>
    public class EquipmentParameterOptionConformityDto
    {
        public int EquipmentParameterId { get; set; }
        public int EquipmentParameterOptionId { get; set; }
        public int ConformingEquipmentParameterId { get; set; }
        public int ConformingEquipmentParameterOptionId { get; set; }
    }
}
