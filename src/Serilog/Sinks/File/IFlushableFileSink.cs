using System.IO;
using Serilog;
using Serilog.Core;
using Serilog.Events;
using Serilog.Sinks.File;

namespace Serilog.Sinks.File
{
    /// <summary>
    /// A file sink that can be flushed to disk.
    /// </summary>
    internal interface IFlushableFileSink
    {
        /// <summary>
        /// Flush the log events to disk immediately. Note that this operation is very slow.
        /// </summary>
        void FlushToDisk();
    }
}
