/*
 * Typed error for a 403 Forbidden reply; its constructor is internal, so only this library creates
 * it.
 */
using System.Net;

namespace Brimeto.Ralvoria.MobileMapping.Sdk.Exceptions;

[Serializable]
public class MobileMappingForbiddenException : MobileMappingException
{
    internal MobileMappingForbiddenException(string message, Exception innerException = null) : base(message, HttpStatusCode.Forbidden, innerException)
    {
    }
}
