/*
 * Typed error for a 401 Unauthorized reply; its constructor is internal, so only this library
 * creates it.
 */
using System.Net;

namespace Brimeto.Ralvoria.MobileMapping.Sdk.Exceptions;

[Serializable]
public class MobileMappingUnauthorizedException : MobileMappingException
{
    internal MobileMappingUnauthorizedException(string message, Exception innerException = null) : base(message, HttpStatusCode.Unauthorized, innerException)
    {
    }
}
