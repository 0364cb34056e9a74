/*
 * Internal async sequence contract whose enumerator accepts an optional CancellationToken.
 */
using System.Collections.Generic;
using System.Threading;

namespace System.Collections.Generic
{
    internal interface IAsyncEnumerable<out T>
    {
        IAsyncEnumerator<T> GetAsyncEnumerator(CancellationToken cancellationToken = default);
    }
}
