namespace RevitPluginCore.Models.Dto
{
    /// <summary>
    /// Зависимый параметр: показывается, только когда в главном параметре выбрана указанная опция
    /// </summary>
    public class DependentEquipmentParameterDto
    {
        public int ParameterId { get; set; }
        public int MainParameterId { get; set; }
        public int MainParameterOptionId { get; set; }
    }
}
