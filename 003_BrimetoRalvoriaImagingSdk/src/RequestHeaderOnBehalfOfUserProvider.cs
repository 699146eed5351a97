using Microsoft.AspNetCore.Http;
using System;

namespace Brimeto.Ralvoria.Imaging.Sdk
{
    /// <summary>
    /// Provides an implementation of <see cref="IOnBehalfOfUserProvider"/> that retrieves the on-behalf-of user TRN 
    /// from the current HTTP request headers.
    /// </summary>
    public class RequestHeaderOnBehalfOfUserProvider : IOnBehalfOfUserProvider
    {
        private readonly IHttpContextAccessor _httpContextAccessor;

        /// <summary>
        /// Initializes a new instance of the <see cref="RequestHeaderOnBehalfOfUserProvider"/> class.
        /// </summary>
        /// <param name="httpContextAccessor">The HTTP context accessor used to retrieve the current request.</param>
        /// <exception cref="ArgumentNullException">Thrown when <paramref name="httpContextAccessor"/> is null.</exception>
        public RequestHeaderOnBehalfOfUserProvider(IHttpContextAccessor httpContextAccessor)
        {
            _httpContextAccessor = httpContextAccessor ?? throw new ArgumentNullException(nameof(httpContextAccessor));
        }

        /// <summary>
        /// Retrieves the on-behalf-of user TRN from the current HTTP request headers.
        /// </summary>
        /// <returns>The on-behalf-of user TRN from the "On-Behalf-Of-User" header if present in the current request, or null if not found.</returns>
        public string? GetOnBehalfOfUserTrn()
        {
            var httpContext = _httpContextAccessor.HttpContext;
            if (httpContext == null)
                return null;

            if (httpContext.Request.Headers.TryGetValue("On-Behalf-Of-User", out var onBehalfOfUserTrn))
                return onBehalfOfUserTrn.ToString();
            
            return null;
        }
    }
}
