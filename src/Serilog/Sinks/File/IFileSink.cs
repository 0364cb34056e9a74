using System.IO;
using System.Runtime.CompilerServices;
using Serilog.Core;
using Serilog.Events;

namespace Serilog.Sinks.File
{
    /// <summary>
    /// Writes log events to a file.
    /// </summary>
    internal interface IFileSink : ILogEventSink, IFlushableFileSink
    {
        /// <summary>
        /// Emit a log event, reporting whether it was written.
        /// </summary>
        bool EmitOrOverflow(LogEvent logEvent);
    }
}
