namespace Serilog.Events
{
    /// <summary>
    /// Designates the severity or detail of a log event.
    /// </summary>
    public enum LogEventLevel
    {
        // Do not change the order of these values!

        /// <summary>
        /// The log event contains very detailed messages, possibly with sensitive application data.
        /// These messages are disabled by default and should never be enabled in production.
        /// </summary>
        Verbose,

        /// <summary>
        /// The log event contains debugging information with short-term usefulness.
        /// </summary>
        Debug,

        /// <summary>
        /// The log event contains messages tracking the progress of the application at a coarse-grained level.
        /// </summary>
        Information,

        /// <summary>
        /// The log event highlights an abnormal activity in the flow of the application.
        /// </summary>
        Warning,

        /// <summary>
        /// The log event marks a failure in the current operation.
        /// </summary>
        Error,

        /// <summary>
        /// The log event marks a failure that will prevent operation of the entire process.
        /// </summary>
        Fatal
    }

    /// <summary>
    /// The aliases depend on the declaration order of LogEventLevel, so reordering its members
    /// shifts them.
    /// </summary>
    internal static class LevelAlias
    {
        public const LogEventLevel Minimum = LogEventLevel.Verbose;

        public const LogEventLevel Maximum = LogEventLevel.Fatal;

        /// <summary>
        /// Off is one past the highest level: Fatal is 5, so Off is 6. A minimum level of Off
        /// therefore lets no event through when levels are compared numerically.
        /// </summary>
        public const LogEventLevel Off = Maximum + 1;
    }
}
