namespace Brimeto.Ralvoria.MobileMapping.Sdk;

/// <summary>
/// Interface for a provider that extracts the user TRN from an incoming request
/// </summary>
public interface IOnBehalfOfUserProvider
{
    /// <summary>
    /// Extracts the on behalf of user TRN from the http context
    /// </summary>
    /// <returns>Extracted user TRNs</returns>
    string GetOnBehalfOfUserTrn();
}
