using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace System.Diagnostics
{
    /// <summary>
    /// Values rise with the amount of data collected, and each level includes the one below it.
    /// Numeric comparison therefore orders them, with None meaning no activity is created.
    /// </summary>
    internal enum ActivitySamplingResult
    {
        // Neither Activity.Id nor Activity.TraceId are populated.
        // The Activity will not be created.
        None = 0,

        // Activity.Id and Activity.TraceId are filled.
        // All Activity properties related to data members are ignored.
        PropagationData = 1,

        // Activity object is populated including the tags, links, events and so forth.
        AllData = 2,

        // In addition to Activity.AllData, Activity.Recorded should be set.
        AllDataAndRecorded = 3
    }
}
