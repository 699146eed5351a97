namespace Brimeto.Ralvoria.Imaging.Sdk;

/// <summary>
/// Provides the TRN of the user on whose behalf requests to the Imaging API are made.
/// </summary>
public interface IOnBehalfOfUserProvider
{
    /// <summary>
    /// Gets the on-behalf-of user TRN, or null when requests are made on no one's behalf.
    /// </summary>
    string? GetOnBehalfOfUserTrn();
}
