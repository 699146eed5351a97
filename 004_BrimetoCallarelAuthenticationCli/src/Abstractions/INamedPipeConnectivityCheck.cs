/*
 * Tells whether the authenticator's named pipe accepts connections.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Brimeto.Callarel.Authentication.Abstractions;

public interface INamedPipeConnectivityCheck
{
    Task<bool> IsAvailableAsync(int timeoutMs = 5000, CancellationToken cancellationToken = default);
}
