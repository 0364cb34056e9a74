using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace System.Diagnostics
{
    /// <summary>
    /// A [Flags] enum, so test for Recorded with a bitwise mask rather than equality.
    /// </summary>
    [Flags]
    internal enum ActivityTraceFlags
    {
        None = 0,

        // The activity (or the parent for root activities) is recorded and will be exported.
        Recorded = 1
    }
}
