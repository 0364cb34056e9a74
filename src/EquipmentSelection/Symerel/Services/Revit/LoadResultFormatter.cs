using Autodesk.Revit.DB;
using RevitPluginCore.Models;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace EquipmentSelection.Symerel.Services.Revit
{
    /// <summary>
    /// Builds the summary lines shown after families are loaded into the project. The arguments
    /// fill the {0} place of each text, e.g. the mark of the type.
    /// </summary>
    public static class LoadResultFormatter
    {
        public static string FormatFamilyResult(FamilyLoadResult result, string[] args)
        {
            var text = new StringBuilder(string.Format(result.IsLoaded
                ? "Типоразмер {0} загружен в проект."
                : "Типоразмер {0} не загружен в проект.", args));

            // The report may be null; severities with no messages are left out, errors first.
            foreach (var group in (result.Report ?? new Dictionary<FailureSeverity, List<string>>())
                .Where(r => r.Value?.Any() == true)
                .OrderByDescending(r => r.Key))
            {
                text.AppendLine().Append(SeverityName(group.Key)).Append(':');
                foreach (var message in group.Value)
                    text.AppendLine().Append(" - ").Append(message);
            }

            return text.ToString();
        }

        public static string FormatNotFoundResult(string[] args)
            => string.Format("Для типоразмера {0} семейство не найдено.", args);

        private static string SeverityName(FailureSeverity severity) => severity switch
        {
            FailureSeverity.Warning => "Предупреждения",
            FailureSeverity.Error => "Ошибки",
            FailureSeverity.DocumentCorruption => "Повреждение документа",
            _ => "Сообщения"
        };
    }
}
