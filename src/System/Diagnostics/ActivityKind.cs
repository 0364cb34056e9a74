using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace System.Diagnostics
{
    /// <summary>
    /// Internal is 0 and therefore the default. Client and Server pair up across a remote call, and
    /// Producer and Consumer pair up across a message.
    /// </summary>
    internal enum ActivityKind
    {
        // Indicates that the Activity represents an internal operation within an application,
        // as opposed to an operations with remote parents or children.
        Internal = 0,

        // Indicates that the Activity covers server-side handling of a synchronous RPC or
        // other remote request.
        Server = 1,

        // Indicates that the Activity describes a request to some remote service.
        Client = 2,

        // Indicates that the Activity describes producers sending an item for processing
        // or scheduling.
        Producer = 3,

        // Indicates that the Activity covers the client or server-side handling of an item
        // portion of a longer-running messaging operation.
        Consumer = 4
    }
}
