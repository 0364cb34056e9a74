/*
 * Internal contract for releasing resources asynchronously through a ValueTask.
 */
using System.Threading.Tasks;

namespace System
{
    internal interface IAsyncDisposable
    {
        ValueTask DisposeAsync();
    }
}
