/*
 * Bridges Microsoft.Extensions.Logging to log4net. The provider hands out one adapter per
 * category, each wrapping the log4net logger of that name, and the adapter maps every level onto
 * the nearest log4net level.
 */
using System;
using log4net;
using Microsoft.Extensions.Logging;

namespace Brimeto.Rw.Wpf.Core.Logging;

/// <summary>
/// Provider for Log4Net.
/// </summary>
internal sealed class Log4NetLoggerProvider: ILoggerProvider
   {
   /// <inheritdoc />
   public ILogger CreateLogger(string categoryName)
      {
      return new Log4NetLoggerAdapter(LogManager.GetLogger(categoryName));
      }

   /// <inheritdoc />
   public void Dispose()
      {
      // Shuts down log4net as a whole, flushing and closing the appenders of every logger, not
      // only the loggers this provider created.
      LogManager.Shutdown();
      }
   }

/// <summary>
/// Logger that uses a Log4Net logger as its sink.
/// </summary>
internal class Log4NetLoggerAdapter : ILogger
   {
   private readonly ILog _log4NetLogger;

   internal Log4NetLoggerAdapter(ILog log4NetLogger)
      {
      _log4NetLogger = log4NetLogger ?? throw new ArgumentNullException(nameof(log4NetLogger));
      }

   /// <inheritdoc />
   public bool IsEnabled(LogLevel logLevel)
      {
      // log4net has no trace level, so Trace is treated as Debug. None is never enabled, and an
      // undefined level throws.
      return logLevel switch
         {
         LogLevel.Trace => _log4NetLogger.IsDebugEnabled,
         LogLevel.Debug => _log4NetLogger.IsDebugEnabled,
         LogLevel.Information => _log4NetLogger.IsInfoEnabled,
         LogLevel.Warning => _log4NetLogger.IsWarnEnabled,
         LogLevel.Error => _log4NetLogger.IsErrorEnabled,
         LogLevel.Critical => _log4NetLogger.IsFatalEnabled,
         LogLevel.None => false,
         _ => throw new ArgumentOutOfRangeException(nameof(logLevel), logLevel.ToString()),
         };
      }

   /// <inheritdoc />
   public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
      {
      // The message is built before anything checks whether its level is enabled; log4net still
      // drops it if that level is off.
      string message = formatter.Invoke(state, exception);

      switch (logLevel)
         {
         case LogLevel.Trace:
         case LogLevel.Debug:
            _log4NetLogger.Debug(message, exception);
            break;
         case LogLevel.Information:
            _log4NetLogger.Info(message, exception);
            break;
         case LogLevel.Warning:
            _log4NetLogger.Warn(message, exception);
            break;
         case LogLevel.Error:
            _log4NetLogger.Error(message, exception);
            break;
         case LogLevel.Critical:
            _log4NetLogger.Fatal(message, exception);
            break;
         // None writes nothing, and undefined levels match no case, so they write nothing either.
         case LogLevel.None:
            break;
         }
      }

   public IDisposable BeginScope<TState>(TState state)
      {
      return null;
      }
   }
