/*
 * Logs handled exceptions through an optional Serilog logger and, by default, also shows them in a
 * Revit TaskDialog. Write builds one message from the custom text and a stack trace shortened by
 * MakeStackTraceRelative, and logs it. It then hands the same parts to ShowTaskDialog.
 * ShowTaskDialog picks the title, instruction and icon from the log level and afterwards returns
 * focus to the add-in window through the focus service.
 */
using System;
using System.Reflection;
using Autodesk.Revit.UI;
using RevitPluginCore.Services.WPF.Interfaces;
using RevitPluginCore.Models.Common;
using Serilog;
using Serilog.Events;

namespace RevitPluginCore.Services.WPF;

internal class LogService : ILogService
{
    private static readonly string ProjectFolderName = Assembly.GetExecutingAssembly().GetName().Name!;
    /// <summary>
    /// The assembly name wrapped in backslashes; for an assembly named RevitPluginCore it is
    /// \RevitPluginCore\, and trace lines are cut just after it.
    /// </summary>
    private static readonly string Marker = $"\\{ProjectFolderName}\\";

    private readonly IWindowFocusService _focusService;
    private readonly ILogger? _logger;

    public LogService(IWindowFocusService focusService, ILogger? logger = null)
    {
        _focusService = focusService;
        _logger = logger;
    }

    public void Write(
        Exception? ex,
        ErrorHandlingStrategy strategy = ErrorHandlingStrategy.ShowDialog,
        LogEventLevel logLevel = LogEventLevel.Error,
        string customMessage = "")
    {
        var relativeStackTrace = MakeStackTraceRelative(ex);
        // With no custom text the message starts with "Handled exception."; the " StackTrace:"
        // part is added only when the relative trace is non-empty, which it is not for a null
        // exception.
        var message = (string.IsNullOrEmpty(customMessage) ? "Handled exception." : customMessage)
                      + (string.IsNullOrEmpty(relativeStackTrace) ? string.Empty : " StackTrace:" + relativeStackTrace);

        _logger?.Write(logLevel, ex, message);

        // Only ShowDialog opens a dialog; LogOnly and any other value just log.
        switch (strategy)
        {
            case ErrorHandlingStrategy.ShowDialog:
                ShowTaskDialog(ex, customMessage, logLevel, relativeStackTrace);
                break;
            case ErrorHandlingStrategy.LogOnly:
                break;
            default:
                break;
        }
    }

    internal static string MakeStackTraceRelative(Exception? ex)
    {
        if (ex == null)
            return string.Empty;

        var originalStackTrace = ex.ToString();

        var lines = originalStackTrace.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);

        for (var i = 0; i < lines.Length; i++)
        {
            var markerIndex = lines[i].IndexOf(Marker, StringComparison.OrdinalIgnoreCase);
            if (markerIndex < 0)
                continue;

            var trimmed = lines[i].Substring(markerIndex + Marker.Length);
            lines[i] = "~\\" + trimmed;
        }

        var result = string.Join(Environment.NewLine, lines);

        return string.IsNullOrEmpty(result) ? "none" : result;
    }


    private void ShowTaskDialog(Exception? ex, string customMessage, LogEventLevel logLevel, string relativeStackTrace)
    {
        // The content falls back from the custom text to the exception message, and then to a
        // fixed text when both are missing; the trace goes into the expandable section only if it
        // has non-whitespace text.
        var dialog = new TaskDialog(GetDialogTitle(logLevel))
        {
            MainInstruction = GetMainInstruction(logLevel),
            MainContent = !string.IsNullOrEmpty(customMessage) ? customMessage : ex?.Message ?? "Ошибка",
            MainIcon = GetTaskDialogIcon(logLevel)
        };

        if (!string.IsNullOrWhiteSpace(relativeStackTrace))
        {
            dialog.ExpandedContent = relativeStackTrace;
        }

        dialog.Show();

        // Runs after Show returns, so the add-in window is reactivated once the modal dialog is
        // closed.
        _focusService.ActivateMainWindow();
    }


    private static string GetDialogTitle(LogEventLevel level) => level switch
    {
        LogEventLevel.Fatal => "Критическая ошибка",
        LogEventLevel.Error => "Ошибка",
        LogEventLevel.Warning => "Предупреждение",
        LogEventLevel.Information => "Информация",
        _ => "Сообщение"
    };

    private static string GetMainInstruction(LogEventLevel level) => level switch
    {
        LogEventLevel.Fatal => "Надстройка не может продолжить работу.",
        LogEventLevel.Error => "Произошла ошибка при выполнении операции.",
        LogEventLevel.Warning => "Вызвано предупреждение.",
        LogEventLevel.Information => "Информационное сообщение.",
        _ => "Обратите внимание."
    };

    /// <summary>
    /// Debug and Verbose, like Information, get the information icon.
    /// </summary>
    private static TaskDialogIcon GetTaskDialogIcon(LogEventLevel level) => level switch
    {
        LogEventLevel.Warning => TaskDialogIcon.TaskDialogIconWarning,
        LogEventLevel.Error or LogEventLevel.Fatal => TaskDialogIcon.TaskDialogIconError,
        _ => TaskDialogIcon.TaskDialogIconInformation
    };
}
