/*
 * Try-pattern hook: returns true and a ScalarValue when conversion applies.
 */
using System.Runtime.CompilerServices;
using Serilog.Events;

namespace Serilog.Core
{
    interface IScalarConversionPolicy
    {
        bool TryConvertToScalar(object value, out ScalarValue result);
    }
}
