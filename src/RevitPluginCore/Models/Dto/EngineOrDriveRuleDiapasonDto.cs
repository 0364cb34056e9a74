/*
 * Carries one range limit of an engine or drive rule: a parameter id and name with integer minimum
 * and maximum bounds.
 */
namespace RevitPluginCore.Models.Dto
{
    public class EngineOrDriveRuleDiapasonDto
    {
        public int ParameterId { get; set; }
        public string ParameterName { get; set; }
        public int MinRequiredValue { get; set; }
        public int MaxRequiredValue { get; set; }


        public EngineOrDriveRuleDiapasonDto()
        {
        }
    }
}
