namespace RevitPluginCore.Models.Dto
{
    /// <summary>
    /// Правило группы: при опции оборудования и опции двигателя задаётся опция-результат оборудования
    /// </summary>
    public class EquipmentEngineOrDriveParametersRuleDto
    {
        public int Id { get; set; }
        public int RuleGroupId { get; set; }
        public ParameterOptionDto ConditionEquipmentOption { get; set; }
        public ParameterOptionDto ConditionEngineOption { get; set; }
        public ParameterOptionDto ResultEquipmentOption { get; set; }
    }
}
