/*
 * Holds a user TRN, set at construction or later through the property, and hands it back on
 * request, or null when none was set.
 */
namespace Brimeto.Ralvoria.Imaging.Sdk;

/// <summary>
/// Configurable implementation of <see cref="IOnBehalfOfUserProvider"/> that allows setting the on-behalf-of user TRN.
/// </summary>
public class ConfigurableOnBehalfOfUserProvider(string? onBehalfOfUserTrn = null) : IOnBehalfOfUserProvider
{
    /// <summary>
    /// Gets or sets on-behalf-of user TRN.
    /// </summary>
    public string? OnBehalfOfUserTrn { get; set; } = onBehalfOfUserTrn;

    /// <summary>
    /// Gets the configured on behalf of user TRN.
    /// </summary>
    /// <returns>The on behalf of user TRN if specified, otherwise null.</returns>
    public string? GetOnBehalfOfUserTrn()
    {
        // The property is read on every call, so a value assigned after construction is returned
        // from then on.
        return OnBehalfOfUserTrn;
    }
}
