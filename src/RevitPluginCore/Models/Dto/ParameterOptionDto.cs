namespace RevitPluginCore.Models.Dto
{
    /// <summary>
    /// Параметр с выбранной опцией (значением)
    /// </summary>
    public class ParameterOptionDto : ParameterDto
    {
        public int OptionId { get; set; }
        public string OptionName { get; set; }
        public string OptionAlias { get; set; }
        public string Unit { get; set; }
    }
}
