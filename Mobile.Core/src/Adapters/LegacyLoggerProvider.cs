/*
 * Creates one LegacyLogger per category name and gives each a way to read the latest
 * LegacyLoggerConfiguration, which an options-monitor callback replaces in a shared field.
 */
using System;
using System.Collections.Concurrent;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Mobile.Core.Adapters;

public class LegacyLoggerProvider : ILoggerProvider
{
    private readonly ConcurrentDictionary<string, LegacyLogger> _loggers = new();
    private readonly IDisposable? _onChangeToken;
    private LegacyLoggerConfiguration? _currentConfig;

    public LegacyLoggerProvider(IOptionsMonitor<LegacyLoggerConfiguration> config)
    {
        _currentConfig = config.CurrentValue;
        
        _onChangeToken = config.OnChange(updatedConfig =>
        {
            _currentConfig = updatedConfig;
        });
    }

    public ILogger CreateLogger(string categoryName)
    {
        // GetOrAdd keeps one cached logger per category; concurrent first calls may build extra
        // instances, but only one is stored and returned.
        return _loggers.GetOrAdd(categoryName, name => new LegacyLogger(GetCurrentConfig));
    }

    /// <summary>
    /// Unsubscribes from config changes; loggers already handed out keep reading the last config.
    /// </summary>
    public void Dispose()
    {
        _loggers.Clear();
        _onChangeToken?.Dispose();
    }
    
    private LegacyLoggerConfiguration GetCurrentConfig() => _currentConfig;
}
