/*
 * Typed error for a 409 Conflict reply; its constructor is internal, so only this library creates
 * it.
 */
using System.Net;

namespace Brimeto.Ralvoria.MobileMapping.Sdk.Exceptions;

[Serializable]
public class MobileMappingConflictException : MobileMappingException
{
    internal MobileMappingConflictException(string message, Exception innerException = null) : base(message, HttpStatusCode.Conflict, innerException)
    {
    }
}
