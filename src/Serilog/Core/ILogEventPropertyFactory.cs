using System.Runtime.CompilerServices;
using Serilog.Events;

namespace Serilog.Core
{
    /// <summary>
    /// Defines a factory for creating properties.
    /// </summary>
    public interface ILogEventPropertyFactory
    {
        /// <summary>
        /// Create a (possibly new) property.
        /// </summary>
        /// <param name="name">The name of the property.</param>
        /// <param name="value">The property value.</param>
        /// <param name="destructureObjects">If true and the value is a structured object, the
        /// object will be destructured rather than rendered using <code>ToString()</code>. This
        /// parameter is only a suggestion to the factory implementation, which must still handle
        /// the case where the destructuring decision hasn't been made by deferring to <see cref="ILogEventPropertyValueFactory.CreatePropertyValue(object, bool)"/>.</param>
        /// <returns>The new property instance.</returns>
        LogEventProperty CreateProperty(string name, object? value, bool destructureObjects = false);
    }
}
