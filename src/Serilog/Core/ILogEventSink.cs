using System;
using Serilog.Events;

namespace Serilog.Core
{
    /// <summary>
    /// Receives log events.
    /// </summary>
    internal interface ILogEventSink
    {
        /// <summary>
        /// Emit the provided log event to the sink. 
        /// </summary>
        /// <param name="logEvent">The log event to write.</param>
        /// <remarks>
        /// Implementations that must take actions at end-of-lifetime should implement <see cref="T:System.IDisposable" />.
        /// </remarks>
        void Emit(LogEvent logEvent);
    }
}
