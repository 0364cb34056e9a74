namespace RevitPluginCore.Services.WPF.Interfaces
{
    using RevitPluginCore.Models.Common;
    using Serilog.Events;
    using System;

    /// <summary>
    /// Интерфейс обработчика ошибок и событий, используемого в контексте работы с Revit WPF.
    /// Определяет методы регистрации и получения сообщений об ошибках, учитывая требования UI-контекста WPF.
    /// </summary>
    public interface ILogService
    {
        /// <summary>
        /// Записывает указанные сообщения и/или исключения в лог в контексте UI-потока WPF.
        /// Использует UI-контекст для показа уведомлений и обработки ошибок с учётом Revit-окружения.
        /// </summary>
        /// <param name="ex">Исключение, которое необходимо зарегистрировать.</param>
        /// <param name="strategy">Единый режим обработки ошибки: показать уведомление или перейти к месту ошибки в контексте Revit.</param>
        /// <param name="logLevel">Уровень лог-сообщения.</param>
        /// <param name="customMessage">Произвольное сообщение для записи в лог.</param>
        void Write(Exception ex = null,
                    ErrorHandlingStrategy strategy = ErrorHandlingStrategy.ShowDialog,
                    LogEventLevel logLevel = LogEventLevel.Error,
                    string customMessage = "");
    }
}
