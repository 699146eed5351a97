/*
 * Error of a failed Imaging API call: the HTTP status and the problem details (RFC 9457) that the
 * service sent, or the plain response body as the detail when the body is not problem details.
 */
using System.Net;
using System.Text.Json;
using Microsoft.AspNetCore.Mvc;

namespace Brimeto.Ralvoria.Imaging.Sdk.Exceptions;

public class ProblemDetailsException : Exception
{
    public ProblemDetailsException(HttpStatusCode statusCode, ProblemDetails problemDetails)
        : base(problemDetails.Detail ?? problemDetails.Title ?? $"Request failed with status {(int)statusCode} ({statusCode})")
    {
        StatusCode = statusCode;
        ProblemDetails = problemDetails;
    }

    /// <summary>
    /// The HTTP status of the response.
    /// </summary>
    public HttpStatusCode StatusCode { get; }

    /// <summary>
    /// The problem details of the response.
    /// </summary>
    public ProblemDetails ProblemDetails { get; }

    internal static async Task<ProblemDetailsException> FromResponseAsync(HttpResponseMessage response)
    {
        var body = response.Content is null ? null : await response.Content.ReadAsStringAsync().ConfigureAwait(false);
        ProblemDetails? problemDetails = null;
        if (!string.IsNullOrWhiteSpace(body))
        {
            try
            {
                problemDetails = JsonSerializer.Deserialize<ProblemDetails>(body, new JsonSerializerOptions(JsonSerializerDefaults.Web));
            }
            catch (JsonException)
            {
            }
        }

        problemDetails ??= new ProblemDetails { Detail = string.IsNullOrWhiteSpace(body) ? null : body };
        problemDetails.Status ??= (int)response.StatusCode;
        problemDetails.Title ??= response.ReasonPhrase;
        return new ProblemDetailsException(response.StatusCode, problemDetails);
    }
}
