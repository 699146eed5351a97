/*
 * Routes every log call, at any of five levels, through one replaceable delegate, so the host
 * decides where messages go; until it assigns LogAction, messages are silently dropped.
 */
using System;

namespace Brimeto.Rw.Plugins
{
    public static class Logger
    {
        /// <summary>
        /// Starts as a no-op, so logging before the host sets up a sink costs nothing and never
        /// throws.
        /// </summary>
        private static Action<LogLevel, string> _logAction = (level, message) => { };

        public static Action<LogLevel, string> LogAction
        {
            get => _logAction;
            // The delegate is invoked without a null check, so assigning null makes every later
            // log call throw NullReferenceException.
            set => _logAction = value;
        }

        public static void Debug(string message)
        {
            LogAction(LogLevel.Debug, message);
        }

        public static void Debug(string format, params object[] args)
        {
            // Formats with the current culture; if the placeholders and args do not match,
            // FormatException is thrown before the delegate sees anything.
            LogAction(LogLevel.Debug, string.Format(format, args));
        }

        public static void Info(string message)
        {
            LogAction(LogLevel.Info, message);
        }

        public static void Info(string format, params object[] args)
        {
            LogAction(LogLevel.Info, string.Format(format, args));
        }

        public static void Warning(string message)
        {
            LogAction(LogLevel.Warning, message);
        }

        public static void Warning(string format, params object[] args)
        {
            LogAction(LogLevel.Warning, string.Format(format, args));
        }

        public static void Error(string message)
        {
            LogAction(LogLevel.Error, message);
        }

        public static void Error(string format, params object[] args)
        {
            LogAction(LogLevel.Error, string.Format(format, args));
        }

        public static void Fatal(string message)
        {
            LogAction(LogLevel.Fatal, message);
        }

        public static void Fatal(string format, params object[] args)
        {
            LogAction(LogLevel.Fatal, string.Format(format, args));
        }
    }
}
