/*
 * Sink contract that writes events in batches, with a separate parameterless hook for an empty
 * batch.
 */
using Serilog.Events;
using Serilog.Sinks.Async;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Serilog.Core
{
    interface IBatchedLogEventSink
    {
        Task EmitBatchAsync(IReadOnlyCollection<LogEvent> batch);
        System.Threading.Tasks.Task OnEmptyBatchAsync();
    }
}
