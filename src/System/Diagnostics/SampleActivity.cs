/*
 * Sampling callback that takes creation options by reference and returns a sampling result.
 */
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace System.Diagnostics
{
    internal delegate ActivitySamplingResult SampleActivity<T>(ref ActivityCreationOptions<T> options);
}
