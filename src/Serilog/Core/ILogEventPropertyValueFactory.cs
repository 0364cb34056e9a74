using Serilog.Events;

namespace Serilog.Core
{
    /// <summary>
    /// Creates property values from .NET objects.
    /// </summary>
    internal interface ILogEventPropertyValueFactory
    {
        /// <summary>
        /// value may be null. When destructureObjects is false, structured objects are rendered
        /// with ToString.
        /// </summary>
        LogEventPropertyValue CreatePropertyValue(object? value, bool destructureObjects = false);
    }
}
