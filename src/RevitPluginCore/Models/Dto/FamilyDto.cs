using System.Collections.Generic;

namespace RevitPluginCore.Models.Dto
{
    /// <summary>
    /// Семейство Revit оборудования
    /// </summary>
    public class FamilyDto
    {
        public int FileId { get; set; }
        public string FileName { get; set; }

        /// <summary>
        /// Клиент (плагин), для которого сделано семейство
        /// </summary>
        public string PluginType { get; set; }

        /// <summary>
        /// Опции, которым должна соответствовать конфигурация (пусто — подходит любая)
        /// </summary>
        public List<ParameterOptionDto> ParameterOptions { get; set; } = new List<ParameterOptionDto>();
    }
}
