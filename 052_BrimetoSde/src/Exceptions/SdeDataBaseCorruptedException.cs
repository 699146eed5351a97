/*
 * Exception for a corrupted database; no constructor sets DbFileName, so the thrower must assign
 * it after construction.
 */
using System;

namespace Brimeto.Sde.Exceptions
{
    [Serializable]
    public sealed class SdeDataBaseCorruptedException : ApplicationException
    {
        public SdeDataBaseCorruptedException() { }

        public SdeDataBaseCorruptedException(string message) : base(message) { }

        public SdeDataBaseCorruptedException(string message, Exception innerException) : base(message, innerException) { }

        public string DbFileName { get; set; }
    }
}
