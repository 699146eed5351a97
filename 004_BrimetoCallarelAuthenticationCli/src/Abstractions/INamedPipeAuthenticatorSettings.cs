/*
 * The authenticator's pipe name and how many authenticator instances serve it.
 */
namespace Brimeto.Callarel.Authentication.Abstractions;

public interface INamedPipeAuthenticatorSettings
{
    string NamedPipeName { get; }
    int NumberOfAuthenticatorInstances { get; }
}
