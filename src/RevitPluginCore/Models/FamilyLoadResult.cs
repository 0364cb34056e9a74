using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace RevitPluginCore.Models
{
    /// <summary>
    /// Результат загрузки семейства
    /// </summary>
    public class FamilyLoadResult
    {
        /// <summary>
        /// Загружено ли семейство
        /// </summary>
        public bool IsLoaded { get; set; }

        /// <summary>
        /// Отчёт о возникновении каких-либо проблем
        /// </summary>
        public Dictionary<FailureSeverity, List<string>> Report { get; set; }

        public FamilyLoadResult(bool isLoaded, Dictionary<FailureSeverity, List<string>> report)
        {
            IsLoaded = isLoaded;
            // The report is stored as passed and may be null; readers should check before indexing
            // by severity.
            Report = report;
        }
    }
}
