/*
 * Describes one engine or drive rule tied to a parameter option id. It holds related options,
 * integer range limits and a list of required options.
 */
using System.Collections.Generic;

namespace RevitPluginCore.Models.Dto
{
    public class EngineOrDriveRuleDto
    {
        public int Id { get; set; }
        public int ParameterOptionId { get; set; }

        public IEnumerable<ParameterOptionDto> ParameterOptions { get; set; }

        // Диапазонные ограничения
        public IEnumerable<EngineOrDriveRuleDiapasonDto> EngineOrDriveRuleDiapasons { get; set; }

        // Коллекция требований (список)
        public IEnumerable<ParameterOptionDto> EngineOrDriveRuleRequirements { get; set; }
    }
}
