/*
 * Initialization failure exception whose only constructor takes both a message and an inner
 * exception.
 */
using System;

namespace Brimeto.Sde.Exceptions
{
    public sealed class SdeInitializationException : Exception
    {
        public SdeInitializationException(string message, Exception innerException) : base(message, innerException) { }
    }
}
