using Serilog.Events;

namespace Serilog
{
    /// <summary>
    /// Determines the mode to use for rolling log files.
    /// </summary>
    internal enum RollingInterval
    {
        /// <summary>
        /// Do not roll the logfile - keep a single file
        /// growing indefinitely.
        /// </summary>
        Infinite,

        /// <summary>
        /// Roll every year.
        /// </summary>
        Year,

        /// <summary>
        /// Roll every calendar month.
        /// </summary>
        Month,

        /// <summary>
        /// Roll every day.
        /// </summary>
        Day,

        /// <summary>
        /// Roll every hour.
        /// </summary>
        Hour,

        /// <summary>
        /// Roll every minute.
        /// </summary>
        Minute
    }
}
