/*
 * Logs messages, warnings and exceptions to a file; its owner must dispose it when done.
 */
using System;

namespace Brimeto.Rw.GedoScan2.Core.Logging
{
    public interface IFileLogger : IDisposable
    {
        void Info(string message);
        void Warning(string message);
        void Error(Exception exception);
    }
}
