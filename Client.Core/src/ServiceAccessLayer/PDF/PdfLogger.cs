using System;
using Microsoft.Extensions.Logging;

namespace Client.Core.ServiceAccessLayer.PDF;

/// <summary>
/// Hands what the PDF generator logs to the app's Logger. Trace and Debug both go out as Debug;
/// an exception given with an entry is logged with the message.
/// </summary>
public class PdfLogger : ILogger
{
    public IDisposable BeginScope<TState>(TState state) where TState : notnull => null;

    public bool IsEnabled(Microsoft.Extensions.Logging.LogLevel logLevel) => logLevel != Microsoft.Extensions.Logging.LogLevel.None;

    public void Log<TState>(Microsoft.Extensions.Logging.LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
    {
        if (!IsEnabled(logLevel))
        {
            return;
        }

        var message = formatter(state, exception);
        if (exception != null)
        {
            Logger.LogException(message, exception);
            return;
        }

        Logger.Log(ToLogLevel(logLevel), message);
    }

    private static LogLevel ToLogLevel(Microsoft.Extensions.Logging.LogLevel logLevel)
    {
        switch (logLevel)
        {
            case Microsoft.Extensions.Logging.LogLevel.Critical:
                return LogLevel.Critical;
            case Microsoft.Extensions.Logging.LogLevel.Error:
                return LogLevel.Error;
            case Microsoft.Extensions.Logging.LogLevel.Warning:
                return LogLevel.Warning;
            case Microsoft.Extensions.Logging.LogLevel.Information:
                return LogLevel.Info;
            default:
                return LogLevel.Debug;
        }
    }
}
