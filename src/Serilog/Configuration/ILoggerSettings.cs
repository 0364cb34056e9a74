/*
 * Lets a settings source apply itself to a LoggerConfiguration instance.
 */
using System.Runtime.CompilerServices;

namespace Serilog.Configuration
{
    internal interface ILoggerSettings
    {
        void Configure(LoggerConfiguration loggerConfiguration);
    }
}
