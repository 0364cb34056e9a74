using System.Collections.Generic;

namespace RevitPluginCore.Models.Dto
{
    public class EngineOrDriveDto
    {
        /// <summary>
        /// ID двигателя
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Название двигателя
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Описание двигателя
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Параметры, доступные для выбора
        /// </summary>
        public List<ParameterOptionDto> ParameterOptions { get; set; }

        /// <summary>
        /// Правила двигателя
        /// </summary>
        public List<EngineOrDriveRuleDto> EngineOrDriveRules { get; set; }
    }
}
