using System;
using System.IO;
using System.Reflection;
using Serilog.Events;
using Serilog.Formatting;

namespace RevitPluginCore.Infrastructure.Handlers
{
    /// <summary>
    /// Формат строки журнала: время, уровень, сообщение и исключение, в стеке которого пути
    /// сокращены до папки проекта (как в LogService)
    /// </summary>
    public class RelativePathFormatter : ITextFormatter
    {
        private static readonly string Marker = $"\\{Assembly.GetExecutingAssembly().GetName().Name}\\";

        public void Format(LogEvent logEvent, TextWriter output)
        {
            output.Write(logEvent.Timestamp.ToString("yyyy-MM-dd HH:mm:ss.fff zzz"));
            output.Write($" [{logEvent.Level}] ");
            output.Write(logEvent.RenderMessage());
            output.WriteLine();

            if (logEvent.Exception == null)
                return;

            var lines = logEvent.Exception.ToString().Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);
            for (var i = 0; i < lines.Length; i++)
            {
                var markerIndex = lines[i].IndexOf(Marker, StringComparison.OrdinalIgnoreCase);
                if (markerIndex >= 0)
                    lines[i] = "~\\" + lines[i].Substring(markerIndex + Marker.Length);
            }
            output.WriteLine(string.Join(Environment.NewLine, lines));
        }
    }
}
