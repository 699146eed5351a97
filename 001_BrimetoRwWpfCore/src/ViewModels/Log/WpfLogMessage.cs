/*
 * Immutable log line paired with a display brush. Trailing carriage returns and line feeds are
 * trimmed, and null text is stored as an empty string. The brush comes from an explicit value,
 * from a TraceLevel, or, when only text is given, from a keyword scan of the lowercased message.
 */
using System.Diagnostics;
using System.Windows.Media;

namespace Brimeto.Rw.Wpf.Core.ViewModels.Log
{
    public sealed class WpfLogMessage
    {
        private static readonly Brush TraceBrush = Brushes.Gray;
        private static readonly Brush DebugBrush = Brushes.DarkGray;
        private static readonly Brush InfoBrush = Brushes.White;
        private static readonly Brush WarnBrush = Brushes.Yellow;
        private static readonly Brush ErrorBrush = Brushes.Red;
        
        public WpfLogMessage(string message, Brush color)
        {
            Message = message?.TrimEnd('\r', '\n') ?? string.Empty;
            Color = color;
        }

        public WpfLogMessage(string message, TraceLevel level) : this(message, GetColor(level))
        {
        }

        public WpfLogMessage(string message) : this(message, GetColor(message?.ToLowerInvariant()))
        {
        }

        public string Message { get; }

        public Brush Color { get; }

        public override string ToString()
        {
            return Message;
        }

        private static Brush GetColor(TraceLevel level)
        {
            switch (level)
            {
                case TraceLevel.Off:
                    return TraceBrush;

                case TraceLevel.Error:
                    return ErrorBrush;

                case TraceLevel.Warning:
                    return WarnBrush;

                case TraceLevel.Info:
                    return InfoBrush;

                case TraceLevel.Verbose:
                    return DebugBrush;

                default:
                    return InfoBrush;
            }
        }

        private static Brush GetColor(string msg)
        {
            if (msg == null)
            {
                return InfoBrush;
            }

            // Checks run from most to least severe and the first match wins. For example,
            // "Warning: debug info" is yellow because "warn" is found before "info" or "debug".
            if (msg.Contains("error") ||
                msg.Contains("exception") ||
                msg.Contains("fatal"))
            {
                return ErrorBrush;
            }

            if (msg.Contains("warn"))
            {
                return WarnBrush;
            }

            if (msg.Contains("info"))
            {
                return InfoBrush;
            }

            // The leading spaces mean only a token preceded by whitespace matches, so "xdbg" does
            // not count as debug.
            if (msg.Contains(" dbg") ||
                msg.Contains("debug"))
            {
                return DebugBrush;
            }

            if (msg.Contains("  tr") ||
                msg.Contains("trace"))
            {
                return TraceBrush;
            }

            // Text with no recognised keyword is shown as info.
            return InfoBrush;
        }
    }
}
