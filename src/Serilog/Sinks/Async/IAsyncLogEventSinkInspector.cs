/*
 * Read-only counters of an async sink: buffer size, queued count, dropped messages.
 */
using System;
using System.Runtime.CompilerServices;

namespace Serilog.Sinks.Async
{
    interface IAsyncLogEventSinkInspector
    {
        Int32 BufferSize { get; }
        Int32 Count      { get; }
        Int64 DroppedMessagesCount { get; }
    }
}
