using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace RevitPluginCore.Services.Revit
{
    /// <summary>
    /// Собирает тексты предупреждений и ошибок транзакций по их важности.
    /// Предупреждения удаляются, при ошибках транзакция откатывается.
    /// </summary>
    internal class CustomFailuresPreprocessor : IFailuresPreprocessor
    {
        /// <summary>
        /// Собранные тексты по важности.
        /// </summary>
        public Dictionary<FailureSeverity, List<string>> CollectedFailures { get; } = new Dictionary<FailureSeverity, List<string>>();

        /// <summary>
        /// Текущий обрабатываемый параметр, номер попытки и их предел; null вне обработки параметров.
        /// </summary>
        public (string ParameterName, int Attempt, int MaxRetries)? CurrentContext { get; set; }

        public FailureProcessingResult PreprocessFailures(FailuresAccessor failuresAccessor)
        {
            bool hasErrors = false;

            foreach (FailureMessageAccessor failure in failuresAccessor.GetFailureMessages())
            {
                var severity = failure.GetSeverity();
                var text = CurrentContext is { } context
                    ? $"{context.ParameterName} (попытка {context.Attempt} из {context.MaxRetries}): {failure.GetDescriptionText()}"
                    : failure.GetDescriptionText();

                if (!CollectedFailures.TryGetValue(severity, out var texts))
                    CollectedFailures[severity] = texts = new List<string>();
                texts.Add(text);

                if (severity == FailureSeverity.Warning)
                    failuresAccessor.DeleteWarning(failure);
                else
                    hasErrors = true;
            }

            return hasErrors ? FailureProcessingResult.ProceedWithRollBack : FailureProcessingResult.Continue;
        }
    }
}
