/*
 * Protects text for the trip to and from the authenticator and reverses it.
 */
namespace Brimeto.Callarel.Authentication.Abstractions;

public interface IProtectData
{
    string Protect(string data);
    string Unprotect(string data);
}
