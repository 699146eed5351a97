namespace Brimeto.Rw.GedoScan2.Ui.Core.Messaging;

/// <summary>
/// Interface to be implemented by components that receive and handle asynchronous requests
/// of type <typeparamref name="TRequest"/>.
/// </summary>
/// <typeparam name="TRequest">Type of the request</typeparam>
public interface IRequestHandler<in TRequest>
{
    /// <summary>
    /// Handles the given request
    /// </summary>
    Task HandleRequestAsync(TRequest request);
}

/// <summary>
/// Interface to be implemented by components that receive and handle asynchronous requests
/// of type <typeparamref name="TRequest"/> returning a result.
/// </summary>
/// <typeparam name="TRequest">Type of the request</typeparam>
/// <typeparam name="TResponse">Type of the response</typeparam>
public interface IRequestHandler<in TRequest, TResponse>
{
    /// <summary>
    /// Handles the given request
    /// </summary>
    Task<TResponse> HandleRequestAsync(TRequest request);
}
