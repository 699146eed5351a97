/*
 * Typed error for a 404 Not Found reply; its constructor is internal, so only this library creates
 * it.
 */
using System.Net;

namespace Brimeto.Ralvoria.MobileMapping.Sdk.Exceptions;

[Serializable]
public class MobileMappingNotFoundException : MobileMappingException
{
    internal MobileMappingNotFoundException(string message, Exception innerException = null) : base(message, HttpStatusCode.NotFound, innerException)
    {
    }
}
