using System;
using System.Collections.Generic;
using Client.Core.ServiceAccessLayer;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Configuration;
using Microsoft.Extensions.Options;
using LogLevel = Microsoft.Extensions.Logging.LogLevel;

namespace Mobile.Core.Adapters;

public static class Extensions
{
    /// <summary>
    /// Clears other logging providers and sends all logging through the legacy logger, using the
    /// configured minimum level.
    /// </summary>
    public static void ConfigureLegacyLogger(this IServiceCollection services)
    {
        var legacyLogManager = Client.Core.ServiceAccessLayer.Logger.LogManager;
        // Builds a temporary provider only to read AppSettings now; the level list is computed
        // once here, not on later settings changes.
        var appSettings = services.BuildServiceProvider().GetService<IOptions<AppSettings>>();

        if (appSettings == null)
        {
            throw new InvalidOperationException(
                "AppStartup - AppSettings must be set before calling ConfigureLegacyLogger.");
        }
        
        // Clearing providers first means console and other default outputs never receive these
        // logs.
        services.AddLogging(logging =>
        {
            // this prevents the default logging from writing to the console.
            // All logs go through the method below, AddLegacyLogger.
            logging.ClearProviders(); 
            
            // add our Legacy logger for writing to log files
            logging.AddLegacyLogger(configs =>
            {
                configs.LogLevels = GetLogLevels(appSettings.Value.MinLogLevel);
                configs.LogManager = legacyLogManager;
            });
        });
    }

    /// <summary>
    /// Adds the LegacyLogger provider which writes log messages to the legacy logging manager.
    /// </summary>
    private static ILoggingBuilder AddLegacyLogger(this ILoggingBuilder builder)
    {
        builder.AddConfiguration();
        // TryAddEnumerable keeps the provider from being registered twice if this runs more than
        // once.
        builder.Services.TryAddEnumerable(ServiceDescriptor.Singleton<ILoggerProvider, LegacyLoggerProvider>());
        // Lets the provider's options bind from the Logging configuration section for this
        // provider.
        LoggerProviderOptions.RegisterProviderOptions<LegacyLoggerConfiguration, LegacyLoggerProvider>(builder.Services);

        return builder;
    }

    /// <summary>
    /// Adds the LegacyLogger provider which writes log messages to the legacy logging manager.
    /// </summary>
    private static ILoggingBuilder AddLegacyLogger(this ILoggingBuilder builder, Action<LegacyLoggerConfiguration> configure)
    {
        builder.AddLegacyLogger();
        builder.Services.Configure(configure);

        return builder;
    }
    
    /// <summary>
    /// The Microsoft Logging system has LogLevels: Trace (0), Debug(1), Information(2), Warning(3), Error(4), Critical (5)
    /// This setting determines the Microsoft Log level - based on it we want to LOG for the level specified and all higher levels.
    /// </summary>
    private static IList<LogLevel> GetLogLevels(LogLevel minLogLevel)
    {
        var logLevels = new List<LogLevel>();

        if (minLogLevel <= LogLevel.Trace)
        {
            logLevels.Add(LogLevel.Trace);
        }
                
        if (minLogLevel <= LogLevel.Debug)
        {
            logLevels.Add(LogLevel.Debug);
        }
                
        if (minLogLevel <= LogLevel.Information)
        {
            logLevels.Add(LogLevel.Information);
        }
                
        if (minLogLevel <= LogLevel.Warning)
        {
            logLevels.Add(LogLevel.Warning);
        }
                
        if (minLogLevel <= LogLevel.Error)
        {
            logLevels.Add(LogLevel.Error);
        }
                
        if (minLogLevel <= LogLevel.Critical)
        {
            logLevels.Add(LogLevel.Critical);
        }

        return logLevels;
    }
}
