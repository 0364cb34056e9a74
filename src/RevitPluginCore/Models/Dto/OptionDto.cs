namespace RevitPluginCore.Models.Dto
{
    /// <summary>
    /// Опция параметра компонента
    /// </summary>
    public class OptionDto
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }
}
