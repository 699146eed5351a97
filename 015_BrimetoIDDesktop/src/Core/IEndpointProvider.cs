/*
 * Identity core (Brimeto.ID): the endpoints of the identity provider.
 */
using System;
using System.Threading.Tasks;

namespace Brimeto.ID
{
    public interface IEndpointProvider
    {
        Task<Uri> RetrieveAuthorizationEndpoint();

        Task<Uri> RetrieveTokenEndpoint();

        Task<Uri> RetrieveTokenRevocationEndpoint();

        Task<Uri> RetrieveEndSessionEndpoint();

        Task<Uri> RetrieveJWKSEndpoint();
    }
}
