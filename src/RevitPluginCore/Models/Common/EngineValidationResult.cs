using System.Collections.Generic;
using RevitPluginCore.Models.Dto;

namespace RevitPluginCore.Models.Common
{
    /// <summary>
    /// Результат проверки двигателя/привода по его правилам
    /// </summary>
    public class EngineValidationResult
    {
        public EngineValidationStatus Status { get; set; }

        /// <summary>
        /// Сообщения о нарушенных правилах (для Invalid)
        /// </summary>
        public List<string> Messages { get; set; } = new List<string>();

        /// <summary>
        /// Параметры, которых не хватает для проверки (для InsufficientData)
        /// </summary>
        public List<int> MissingParameterIds { get; set; } = new List<int>();

        /// <summary>
        /// Правило, которому удовлетворяет двигатель (для Valid)
        /// </summary>
        public EngineOrDriveRuleDto MatchedRule { get; set; }
    }
}
