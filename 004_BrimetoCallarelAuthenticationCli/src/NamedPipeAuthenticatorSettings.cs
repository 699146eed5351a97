/*
 * Read-only holder exposing the configured pipe name and authenticator instance count through the
 * settings interface.
 */
using Brimeto.Callarel.Authentication.Abstractions;

namespace Brimeto.Callarel.Authentication.Client;

public class NamedPipeAuthenticatorSettings : INamedPipeAuthenticatorSettings
{
    private string _namedPipeName;
    private int _numberOfAuthenticatorInstances;

    /// <summary>
    /// Neither value is checked, so a null name or a zero or negative count is kept as given.
    /// </summary>
    public NamedPipeAuthenticatorSettings(string namedPipeName, int numberOfAuthenticatorInstances)
    {
        _namedPipeName = namedPipeName;
        _numberOfAuthenticatorInstances = numberOfAuthenticatorInstances;
    }
    
    public string NamedPipeName
    {
        get
        {
            return _namedPipeName;
        }
    }

    public int NumberOfAuthenticatorInstances
    {
        get
        {
            return _numberOfAuthenticatorInstances;
        }
    }
}
