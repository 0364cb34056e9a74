namespace Serilog.Core
{
    /// <summary>
    /// Parameters to core serilog members that needs to be visible for tests and sinks, but not for end users
    /// </summary>
    static class Constants
    {
        /// <summary>
        /// Name for the "SourceContext" property
        /// </summary>
        public const string SourceContextPropertyName = "SourceContext";
    }
}
