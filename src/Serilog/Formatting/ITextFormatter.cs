using System;
using System.IO;
using System.Linq;
using Serilog.Events;

namespace Serilog.Formatting
{
    /// <summary>
    /// Controls the rendering of log events into text, for example to log files or the console.
    /// Used by <see cref="T:Serilog.Sinks.Console.ConsoleSink" /> and <see cref="T:Serilog.Sinks.File.FileSink" />.
    /// </summary>
    /// <remarks>Each sink owns its own <see cref="ITextFormatter" /> instance and
    /// <see cref="M:Serilog.Formatting.ITextFormatter.Format(Serilog.Events.LogEvent,System.IO.TextWriter)" />
    /// will not be called from multiple threads at the same time.</remarks>
    internal interface ITextFormatter
    {
        /// <summary>
        /// Format the log event into the output.
        /// </summary>
        /// <param name="logEvent">The event to format.</param>
        /// <param name="output">The output.</param>
        void Format(LogEvent logEvent, TextWriter output);
    }
}
