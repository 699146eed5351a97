/*
 * Reports whether a named pipe server accepts a connection, by connecting and immediately
 * disposing the stream without sending a request. It never throws. A successful connect returns
 * true; cancellation, timeout or any other failure is logged at debug level and returns false.
 */
using Microsoft.Extensions.Logging;
using System;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;
using Brimeto.Callarel.Authentication.Abstractions;

namespace Brimeto.Callarel.Authentication.Client;

public class NamedPipeConnectivityCheck : INamedPipeConnectivityCheck
{
    private readonly string _pipeName;
    private readonly ILogger<NamedPipeConnectivityCheck>? _logger;
    private readonly int _defaultTimeoutMs;
    
    public NamedPipeConnectivityCheck(string pipeName, ILogger<NamedPipeConnectivityCheck>? logger = null, int defaultTimeoutMs = 5000)
    {
        _pipeName = pipeName;
        _logger = logger;
        _defaultTimeoutMs = defaultTimeoutMs;
    }

    public async Task<bool> IsAvailableAsync(int timeoutMs = 5000, CancellationToken cancellationToken = default)
    {
        // The parameter's default stands for the timeout configured on this instance.
        if (timeoutMs == 5000) timeoutMs = _defaultTimeoutMs;
        try
        {
            // The linked source fires on whichever comes first: the caller's token or timeoutMs.
            using var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            cts.CancelAfter(timeoutMs);

            var pipeClientStream = new NamedPipeClientStream(".", _pipeName, PipeDirection.InOut, PipeOptions.Asynchronous, System.Security.Principal.TokenImpersonationLevel.Impersonation);
            try
            {
                // ConnectAsync with only a token keeps trying until a server is available, so the
                // linked token is its only bound.
                await pipeClientStream.ConnectAsync(cts.Token);
                _logger?.LogDebug("Successfully connected to named pipe: {PipeName}", _pipeName);
                return true;
            }
            finally
            {
                await pipeClientStream.DisposeAsync();
            }
        }
        catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
        {
            _logger?.LogDebug("Named pipe availability check was cancelled");
            return false; // Return false for cancellation instead of throwing
        }
        catch (TimeoutException)
        {
            _logger?.LogDebug("Named pipe connection timed out after {TimeoutMs}ms", timeoutMs);
            return false;
        }
        catch (Exception ex)
        {
            _logger?.LogDebug(ex, "Named pipe is not available: {PipeName}", _pipeName);
            return false; // Handle all other exceptions gracefully
        }
    }
}
