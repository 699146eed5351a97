/*
 * Base error that holds the HTTP status of a failed call; FromResponse turns a response into the
 * matching typed subclass and uses the response body as the message.
 */
using System.Net;

namespace Brimeto.Ralvoria.MobileMapping.Sdk.Exceptions;

[Serializable]
public class MobileMappingException : Exception
{
    public HttpStatusCode StatusCode { get; }

    protected MobileMappingException(string message, HttpStatusCode statusCode, Exception innerException = null) : base(message, innerException)
    {
        StatusCode = statusCode;
    }

    /// <summary>
    /// Returns the error rather than throwing it, so callers must throw it themselves; for example,
    /// a 409 yields MobileMappingConflictException, while a 500 yields this base type carrying 500.
    /// </summary>
    internal static async Task<Exception> FromResponse(HttpResponseMessage response, Exception innerException = null)
    {
        string reason = null;
        // With no Content, the message falls back to "Unknown Error"; an empty body stays an empty
        // message, since ?? replaces only null.
        if (response.Content is not null)
            reason = await response.Content.ReadAsStringAsync();

        return response.StatusCode switch
        {
            HttpStatusCode.NotFound => new MobileMappingNotFoundException(reason ?? "Unknown Error", innerException),
            HttpStatusCode.BadRequest => new MobileMappingBadRequestException(reason ?? "Unknown Error", innerException),
            HttpStatusCode.Unauthorized => new MobileMappingUnauthorizedException(reason ?? "Unknown Error", innerException),
            HttpStatusCode.Forbidden => new MobileMappingForbiddenException(reason ?? "Unknown Error", innerException),
            HttpStatusCode.Conflict => new MobileMappingConflictException(reason ?? "Unknown Error", innerException),
            _ => new MobileMappingException(reason ?? "Unknown Error", response.StatusCode, innerException)
        };
    }
}
