namespace Brimeto.Ralvoria.MobileMapping.Sdk.Constants;

/// <summary>
/// Collection of constant values relating to HTTP headers
/// </summary>
public static class HttpHeaders
{
    /// <summary>
    /// Custom header where the TRN of the user on whose behalf the request is made
    /// </summary>
    public const string OnBehalfOfUser = "On-Behalf-Of-User";
}
