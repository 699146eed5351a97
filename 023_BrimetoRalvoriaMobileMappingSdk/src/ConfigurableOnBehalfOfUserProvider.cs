using Brimeto.ID;

namespace Brimeto.Ralvoria.MobileMapping.Sdk;

public class ConfigurableOnBehalfOfUserProvider : IOnBehalfOfUserProvider
{
    /// <summary>
    /// The user TRN to be provided to MobileMapping
    /// </summary>
    public string? OnBehalfOfUserTrn { get; set; }

    public ConfigurableOnBehalfOfUserProvider(string? onBehalfOfUserTrn = null)
    {
        OnBehalfOfUserTrn = onBehalfOfUserTrn;
    }

    /// <inheritdoc />
    public string? GetOnBehalfOfUserTrn()
    {
        return OnBehalfOfUserTrn;
    }
}
