namespace RevitPluginCore.Models.Dto
{
    /// <summary>
    /// Параметр IFC
    /// </summary>
    public class IfcParameterDto
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }
}
