namespace RevitPluginCore.Models.Dto
{
    /// <summary>
    /// Соответствие опций в типоисполнении: выбранная целевая опция влечёт соответствующую
    /// </summary>
    public class SymbolParameterOptionConformityDto
    {
        public int TargetParameterId { get; set; }
        public int TargetParameterOptionId { get; set; }
        public int ConformingParameterId { get; set; }
        public int ConformingParameterOptionId { get; set; }
    }
}
