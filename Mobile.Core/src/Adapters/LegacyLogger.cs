/*
 * Bridges Microsoft.Extensions.Logging to the legacy log manager: each call fetches the current
 * configuration, filters by its list of enabled levels, then forwards either the exception or the
 * formatted message at a mapped legacy level.
 */
using System;
using Client.Core.ServiceAccessLayer;
using Microsoft.Extensions.Logging;
using LogLevel = Microsoft.Extensions.Logging.LogLevel;
using LegacyLogLevel = Client.Core.ServiceAccessLayer.LogLevel;

namespace Mobile.Core.Adapters;


public class LegacyLogger : ILogger
{
    /// <summary>
    /// A delegate rather than a stored config, so when the provider swaps its config on change,
    /// loggers already created see the new one on their next call.
    /// </summary>
    private readonly Func<LegacyLoggerConfiguration> _getCurrentConfig;

    public LegacyLogger(Func<LegacyLoggerConfiguration> getCurrentConfig)
    {
        _getCurrentConfig = getCurrentConfig;
    }

    /// <summary>
    /// Scopes are not supported; null is returned and state is ignored.
    /// </summary>
    public IDisposable? BeginScope<TState>(TState state) where TState : notnull
    {
        return null;
    }

    public bool IsEnabled(LogLevel logLevel)
    {
        // A level is enabled only if it is in the configured list; lists built from a minimum
        // level never include LogLevel.None.
        return _getCurrentConfig().LogLevels.Contains(logLevel);
    }

    public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception,
        Func<TState, Exception?, string> formatter)
    {
        if (!IsEnabled(logLevel))
        {
            return;
        }

        var logManager = _getCurrentConfig().LogManager;
        
        // With an exception present, only the exception is logged; the formatted message and the
        // level are dropped.
        if (exception != null)
        {
            logManager.LogException(exception);
            return;
        }

        logManager.Log(ToLegacyLevel(logLevel), formatter(state, exception));
    }

    /// <summary>
    /// Trace and Debug both become legacy Debug, and None becomes Info; any value outside the enum
    /// throws ArgumentException.
    /// </summary>
    private LegacyLogLevel ToLegacyLevel(LogLevel logLevel)
    {
        switch (logLevel)
        {
            case LogLevel.Trace:
            case LogLevel.Debug:
                return LegacyLogLevel.Debug;
            case LogLevel.Critical:
                return LegacyLogLevel.Critical;
            case LogLevel.Error:
                return LegacyLogLevel.Error;
            case LogLevel.Warning:
                return LegacyLogLevel.Warning;
            case LogLevel.Information:
            case LogLevel.None:
                return LegacyLogLevel.Info;
            default:
                throw new ArgumentException(nameof(logLevel));
        }
    }
}
