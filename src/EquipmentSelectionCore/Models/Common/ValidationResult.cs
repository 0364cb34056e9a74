/*
 * Holds the error texts of one configuration check; the configuration counts as valid only while
 * no error has been added.
 */
using System.Collections.Generic;

namespace EquipmentSelectionCore.Models.Common
{
    /// <summary>
    /// Результат проверки конфигурации
    /// </summary>
    public class ValidationResult
    {
        public bool IsValid => Errors.Count == 0;
        public List<string> Errors { get; } = new List<string>();
    }
}
