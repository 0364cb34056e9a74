/*
 * Receives an inspector when an async sink starts and stops being monitored.
 */
using System.Runtime.CompilerServices;

namespace Serilog.Sinks.Async
{
    interface IAsyncLogEventSinkMonitor
    {
        void StartMonitoring(IAsyncLogEventSinkInspector inspector);
        void StopMonitoring(IAsyncLogEventSinkInspector inspector);
    }
}
