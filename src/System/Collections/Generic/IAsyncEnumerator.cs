/*
 * Async cursor: await MoveNextAsync, then read Current; disposed asynchronously.
 */
using System;
using System.Threading.Tasks;

namespace System.Collections.Generic
{
    internal interface IAsyncEnumerator<out T> : IAsyncDisposable
    {
        
        ValueTask<bool> MoveNextAsync();
        T Current { get; }
    }
}
