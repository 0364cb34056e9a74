using System.IO;
using RevitPluginCore.Services.WPF;
using Serilog.Events;
using Serilog.Formatting;

namespace RevitPluginCore.Infrastructure.Handlers
{
    /// <summary>
    /// Формат строки журнала: время, уровень, сообщение и исключение, в стеке которого пути
    /// сокращены до папки проекта тем же методом, что и в LogService
    /// </summary>
    public class RelativePathFormatter : ITextFormatter
    {
        public void Format(LogEvent logEvent, TextWriter output)
        {
            output.Write(logEvent.Timestamp.ToString("yyyy-MM-dd HH:mm:ss.fff zzz"));
            output.Write($" [{logEvent.Level}] ");
            output.Write(logEvent.RenderMessage());
            output.WriteLine();

            if (logEvent.Exception == null)
                return;

            output.WriteLine(LogService.MakeStackTraceRelative(logEvent.Exception));
        }
    }
}
