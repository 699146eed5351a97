/*
 * Stand-in for the SDE engine binding: library start-up and settings, handles, results, errors
 * and the engine log. The engine's rendering and caching are not rebuilt; its settings are kept.
 */
using System;

namespace Brimeto.Sde
{
    /// <summary>16-byte engine handle.</summary>
    public struct SdeOpaquePtr
    {
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 16)]
        public byte[] _;

        internal static SdeOpaquePtr From(Guid id) => new SdeOpaquePtr { _ = id.ToByteArray() };

        internal Guid ToGuid() => _ is { Length: 16 } ? new Guid(_) : Guid.Empty;

        public override string ToString() => ToGuid().ToString();
    }

    public enum SdeResult : long
    {
        Success = 0,
        APIFunctionFailed = 1,
        InvalidHandle = 2,
        FileError = 3,
        EmptyScan = 406,
    }

    public enum SdeErrorLevel
    {
        Normal,
        Info,
        Message,
        Debug,
        Warning,
        Error,
        Critical,
    }

    public class SdeException : Exception
    {
        public SdeException(SdeResult result, string message) : base(message)
        {
            Result = result;
        }

        internal SdeResult Result { get; }

        public SdeResult ErrorCode => Result;

        /// <summary>Callback answer that lets the engine go on.</summary>
        public static SdeCallbackResult Continue() => SdeCallbackResult.Continue;

        /// <summary>Callback answer that stops the engine's current work.</summary>
        public static SdeCallbackResult StopProcess() => SdeCallbackResult.Stop;
    }

    public delegate void SdeLogEventHandler(string message, SdeErrorLevel errorType);

    /// <summary>Receives the engine's messages from the given level up.</summary>
    public sealed class Log
    {
        private static event SdeLogEventHandler Messages;

        public Log(SdeErrorLevel level)
        {
            Level = level;
            Messages += Forward;
        }

        internal SdeErrorLevel Level { get; }

        public event SdeLogEventHandler LogEvent;

        internal static void Write(SdeErrorLevel level, string message) => Messages?.Invoke(message, level);

        private void Forward(string message, SdeErrorLevel level)
        {
            if (level >= Level)
            {
                LogEvent?.Invoke(message, level);
            }
        }
    }

    public static class Library
    {
        public static long CloudCacheSize { get; set; } = 250_000_000;
        public static long RenderCacheSize { get; } = 100_000_000;
        public static long BestVideoMemorySize { get; } = 512_000_000;

        /// <summary>True while loading is paused by Execute("PauseOn").</summary>
        internal static bool LoadingPaused { get; private set; }

        public static void Init(string configuration)
        {
            Log.Write(SdeErrorLevel.Info, "engine stand-in started");
        }

        public static void Uninit()
        {
        }

        /// <summary>Runs a named engine command: PauseOn and PauseOff pause and resume loading.</summary>
        public static void Execute(string command, string argument)
        {
            switch (command)
            {
                case "PauseOn":
                    LoadingPaused = true;
                    break;
                case "PauseOff":
                    LoadingPaused = false;
                    break;
                default:
                    throw new SdeException(SdeResult.APIFunctionFailed, "unknown command " + command);
            }
        }

        public static void ClearCloudCache()
        {
        }
    }
}
