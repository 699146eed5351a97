/*
 * Identity core (Brimeto.ID): an authenticator that signs a user in (LocalhostAuthenticator in
 * Brimeto.ID.Desktop). Callers only pass it around by this type.
 */
namespace Brimeto.ID
{
    public interface IAuthenticator
    {
    }
}
