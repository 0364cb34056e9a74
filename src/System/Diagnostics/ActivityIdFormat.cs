using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace System.Diagnostics
{
    /// <summary>
    /// Unknown is 0, so an uninitialised value is never taken for W3C.
    /// </summary>
    internal enum ActivityIdFormat
    {
        // Unknown Id format.
        Unknown = 0,

        // Activity has Hierarchical (1.0) Id format.
        Hierarchical = 1,

        // Activity has W3C (2.0) Id format.
        W3C = 2
    }
}
