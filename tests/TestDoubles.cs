using System;
using System.Collections.Generic;
using System.IO;
using RevitPluginCore.Infrastructure;
using RevitPluginCore.Models.Common;
using RevitPluginCore.Services.WPF.Interfaces;
using Serilog.Events;

namespace Tests
{
    /// <summary>Records what the code logs, in place of the log service's dialog and focus steps.</summary>
    internal sealed class LogDouble : ILogService
    {
        public readonly List<(Exception Ex, ErrorHandlingStrategy Strategy, LogEventLevel Level, string Message)> Entries = new();

        public void Write(Exception ex = null, ErrorHandlingStrategy strategy = ErrorHandlingStrategy.ShowDialog,
            LogEventLevel logLevel = LogEventLevel.Error, string customMessage = "")
        {
            lock (Entries) Entries.Add((ex, strategy, logLevel, customMessage));
        }
    }

    /// <summary>Settings with a client folder of its own under the temp folder.</summary>
    internal sealed class ConfigDouble(string url = "http://localhost/") : IAddonConfig
    {
        public string ServerAddress => url;
        public string ClientName => "symerel";
        public string ClientOwner => "Symerel";
        public string ClientBaseFolder { get; } = Path.Combine(Path.GetTempPath(), "tests-" + Guid.NewGuid().ToString("N"));
        public string PluginUserGuid => "user";
        public string Version => "1.0.0.0";
    }
}
