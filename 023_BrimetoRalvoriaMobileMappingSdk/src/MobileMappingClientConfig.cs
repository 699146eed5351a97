using System;

namespace Brimeto.Ralvoria.MobileMapping.Sdk;

public class MobileMappingClientConfig
{
    /// <summary>
    /// For local servers when we want to run over https but with a developer certificate.
    /// </summary>
    public bool IgnoreSslErrors { get; set; }

    /// <summary>
    /// Number of times to retry a HTTP request.
    /// </summary>
    public int Retries { get; set; } = 3;

    /// <summary>
    /// HTTP request timeout.
    /// </summary>
    public TimeSpan HttpTimeout { get; set; } = TimeSpan.FromMinutes(5);
}
