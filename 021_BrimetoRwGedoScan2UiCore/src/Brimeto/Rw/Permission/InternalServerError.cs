/*
 * Thrown by the permission client when the permission service answers a call with a fault.
 */
using System;

namespace Brimeto.Rw.Permission
{
    public sealed class InternalServerError : Exception
    {
        public InternalServerError(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
