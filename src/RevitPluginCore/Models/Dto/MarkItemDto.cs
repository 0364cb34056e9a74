namespace RevitPluginCore.Models.Dto
{
    /// <summary>
    /// Позиция маркировки
    /// </summary>
    public class MarkItemDto
    {
        public int Position { get; set; }
        public string Prefix { get; set; }
        public string Suffix { get; set; }
        public string ParameterName { get; set; }
        public int? ParameterForFilterId { get; set; }
    }
}
