/*
 * Identity core (Brimeto.ID): turns a token into its claims.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Brimeto.ID
{
    public interface IClaimsetProvider
    {
        Task<IDictionary<string, object>> RetrieveClaimset(string token);
    }
}
