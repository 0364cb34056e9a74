/*
 * Shortcut extension methods over ILogService.Write that fix the error-handling strategy and the
 * Serilog level, so call sites pass only a message and optionally an exception. Log methods use
 * LogOnly and Show methods use ShowDialog.
 */
using System;
using RevitPluginCore.Models.Common;
using RevitPluginCore.Services.WPF.Interfaces;
using Serilog.Events;

namespace RevitPluginCore.Infrastructure.Extensions
{
    /// <summary>
    /// Краткие вызовы ILogService.Write: Log* только пишут в журнал, Show* ещё и показывают диалог
    /// </summary>
    public static class LogServiceExtensions
    {
        /// <summary>
        /// The Info and message-only Warning variants pass a null exception, so only the message is
        /// recorded.
        /// </summary>
        public static void LogInfo(this ILogService logger, string message)
            => logger.Write(null, ErrorHandlingStrategy.LogOnly, LogEventLevel.Information, message);

        public static void LogWarning(this ILogService logger, string message)
            => logger.Write(null, ErrorHandlingStrategy.LogOnly, LogEventLevel.Warning, message);

        /// <summary>
        /// The message defaults to an empty string rather than null, so a call with only an
        /// exception still hands Write a non-null message.
        /// </summary>
        public static void LogWarning(this ILogService logger, Exception ex, string message = "")
            => logger.Write(ex, ErrorHandlingStrategy.LogOnly, LogEventLevel.Warning, message);

        public static void LogError(this ILogService logger, Exception ex, string message = "")
            => logger.Write(ex, ErrorHandlingStrategy.LogOnly, LogEventLevel.Error, message);

        /// <summary>
        /// ShowInfo still uses the dialog strategy even though its level is Information, so the
        /// strategy and the level are chosen independently.
        /// </summary>
        public static void ShowInfo(this ILogService logger, string message)
            => logger.Write(null, ErrorHandlingStrategy.ShowDialog, LogEventLevel.Information, message);

        public static void ShowWarning(this ILogService logger, string message)
            => logger.Write(null, ErrorHandlingStrategy.ShowDialog, LogEventLevel.Warning, message);

        public static void ShowError(this ILogService logger, string message)
            => logger.Write(null, ErrorHandlingStrategy.ShowDialog, LogEventLevel.Error, message);

        public static void ShowError(this ILogService logger, Exception ex, string message = "")
            => logger.Write(ex, ErrorHandlingStrategy.ShowDialog, LogEventLevel.Error, message);
    }
}
