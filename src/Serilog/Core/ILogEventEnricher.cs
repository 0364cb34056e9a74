using Serilog.Configuration;
using Serilog.Events;

namespace Serilog.Core
{
    /// <summary>
    /// Enrich log events with additional properties.
    /// </summary>
    /// <remarks>Code implementing this interface must be threadsafe.</remarks>
    public interface ILogEventEnricher
    {
        /// <summary>
        /// Enrich the log event.
        /// </summary>
        /// <param name="logEvent">The log event to enrich.</param>
        /// <param name="propertyFactory">Factory for creating new properties to add to the event.</param>
        void Enrich(LogEvent logEvent, ILogEventPropertyFactory propertyFactory);
    }

    internal interface IDestructuringPolicy
    {
        /// <summary>
        /// The result is only meaningful when true is returned.
        /// </summary>
        bool TryDestructure(object value, ILogEventPropertyValueFactory propertyValueFactory, out LogEventPropertyValue result);
    }

    internal interface ILogEventFilter
    {
        /// <summary>
        /// Returning false keeps the event from being logged.
        /// </summary>
        bool IsEnabled(LogEvent logEvent);
    }
}
