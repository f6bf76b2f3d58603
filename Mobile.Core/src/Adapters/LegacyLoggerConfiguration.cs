/*
 * Holds logger settings for the legacy side: a list of log levels that starts empty, and a
 * LogManager that stays null until it is set.
 */
using Client.Core.ServiceAccessLayer;
using Microsoft.Extensions.Logging;
using System.Collections.Generic;
using LogLevel = Microsoft.Extensions.Logging.LogLevel;

namespace Mobile.Core.Adapters
{
    public class LegacyLoggerConfiguration
    {
        public IList<LogLevel> LogLevels { get; set; } = new List<LogLevel>();
        public LogManager LogManager { get; set; } = null;
    }
}
