/*
 * Handles a request that carries no input and asynchronously returns a TResponse.
 */
namespace Brimeto.Rw.GedoScan2.Ui.Core.Messaging;

public interface IRequestDataHandler<TResponse>
{
    /// <summary>
    /// Handles an asynchronous request and returns a response
    /// </summary>
    Task<TResponse> HandleRequestAsync();
}
