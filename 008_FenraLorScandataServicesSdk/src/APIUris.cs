/*
 * Maps a stack name to the fixed base URI of one service environment, each built once as a static
 * field. The checks run in a fixed order, some by prefix and some by exact name, all ignoring
 * case; a name that none of them accepts throws.
 */
using System;

namespace FenraLor.ScandataServices.Sdk
{
    /// <summary>
    /// Lists the common API URIs (a.k.a Stacks) and allows creation of custom API URIs
    /// </summary>
public static class APIUris
{
    static readonly Uri LocalUri = new Uri("http://localhost:7224/");
    static readonly Uri DevUri = new Uri("https://dev.cloudapi.example/scan-data-services/1.0");
    static readonly Uri QaUri = new Uri("https://qa.cloudapi.example/scan-data-services/1.0");
    static readonly Uri StageUri = new Uri("https://stage.cloudapi.example/scan-data-services/1.0");
    static readonly Uri RcUri = new Uri("https://cloudapi.example/scan-data-services/1.0-rc");
    static readonly Uri ProdUri = new Uri("https://cloudapi.example/scan-data-services/1.0");
    /// <summary>
    /// SBX lives on the DEV host under its own path, yet only the exact name SBX reaches it.
    /// </summary>
    static readonly Uri SbxUri = new Uri("https://dev.cloudapi.example/scan-data-services/sbx/1.0");

    /// <summary>
    /// Stack name for local instances
    /// </summary>
    public const string LOCAL = "LOCAL";

    /// <summary>
    /// Stack name for SBX instance
    /// </summary>
    public const string SBX = "SBX";

    /// <summary>
    /// Stack name for DEV instance
    /// </summary>
    public const string DEV = "DEV";

    /// <summary>
    /// Stack name for QA instance
    /// </summary>
    public const string QA = "QA";

    /// <summary>
    /// Stack name for STAG instance
    /// </summary>
    public const string STAG = "STAG";

    /// <summary>
    /// Stack name for RC instance
    /// </summary>
    public const string RC = "RC";

    /// <summary>
    /// Stack name for PROD instance
    /// </summary>
    public const string PROD = "PROD";

    /// <summary>
    /// Get preconfigured Uri for use with the SDK services
    /// </summary>
    /// <param name="stackName"></param>
    /// <returns></returns>
    public static Uri GetBrimetoCloudAPIProxyUri(string stackName)
    {
        // Null and the empty string are both rejected as ArgumentNullException.
        if (string.IsNullOrEmpty(stackName))
        {
            throw new ArgumentNullException(nameof(stackName));
        }

        // Prefix match: "localhost" or "local-1" resolve here too.
        if (stackName.StartsWith(LOCAL, StringComparison.InvariantCultureIgnoreCase))
        {
            return LocalUri;
        }

        // Exact match only, so "sbx2" passes every check and throws.
        if (stackName.Equals(SBX, StringComparison.InvariantCultureIgnoreCase))
        {
            return SbxUri;
        }

        // Prefix match: "dev" and "development" both land here.
        if (stackName.StartsWith(DEV, StringComparison.InvariantCultureIgnoreCase))
        {
            return DevUri;
        }

        // QA and RC are exact matches, so "qa1" throws.
        if (stackName.Equals(QA, StringComparison.InvariantCultureIgnoreCase))
        {
            return QaUri;
        }

        // Prefix match: "stage" and "staging" both map to the stage URI.
        if (stackName.StartsWith(STAG, StringComparison.InvariantCultureIgnoreCase))
        {
            return StageUri;
        }

        if (stackName.Equals(RC, StringComparison.InvariantCultureIgnoreCase))
        {
            return RcUri;
        }

        // Prefix match, so "production" resolves here.
        if (stackName.StartsWith(PROD, StringComparison.InvariantCultureIgnoreCase))
        {
            return ProdUri;
        }

        // A stack name that does not start the string, such as "my-dev", also ends here.
        throw new ArgumentOutOfRangeException(nameof(stackName),"Unsupported stack. Try one of local|dev|qa|stage|prod.");
    }
}
}
