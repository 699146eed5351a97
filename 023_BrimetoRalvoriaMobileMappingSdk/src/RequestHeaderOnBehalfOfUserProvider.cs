/*
 * Supplies the user TRN for on-behalf-of calls from the On-Behalf-Of-User header of the current
 * ASP.NET Core request. It returns null when there is no current HttpContext or the header is
 * absent.
 */
using Microsoft.AspNetCore.Http;
using System;
using Brimeto.ID;

namespace Brimeto.Ralvoria.MobileMapping.Sdk;

public class RequestHeaderOnBehalfOfUserProvider : IOnBehalfOfUserProvider
{
    private readonly IHttpContextAccessor _httpContextAccessor;

    public RequestHeaderOnBehalfOfUserProvider(IHttpContextAccessor httpContextAccessor) 
    {
        _httpContextAccessor = httpContextAccessor ?? throw new ArgumentNullException(nameof(httpContextAccessor));
    }

    /// <inheritdoc />
    public string? GetOnBehalfOfUserTrn()
    {
        var httpContext = _httpContextAccessor.HttpContext;
        if (httpContext == null)
            return null;

        // If the header has several values, StringValues.ToString joins them with commas.
        if (httpContext.Request.Headers.TryGetValue("On-Behalf-Of-User", out var headerValue))
            return headerValue.ToString();

        return null;
    }
}
