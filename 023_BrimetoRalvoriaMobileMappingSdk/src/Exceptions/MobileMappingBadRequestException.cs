/*
 * Typed error for a 400 Bad Request reply; its constructor is internal, so only this library
 * creates it.
 */
using System.Net;

namespace Brimeto.Ralvoria.MobileMapping.Sdk.Exceptions;

[Serializable]
public class MobileMappingBadRequestException : MobileMappingException
{
    internal MobileMappingBadRequestException(string message, Exception innerException = null) : base(message, HttpStatusCode.BadRequest, innerException)
    {
    }
}
