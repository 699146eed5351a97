/*
 * Stand-in for the local authenticator service, which cannot be had here: it listens on a named
 * pipe (a Unix socket on Linux) and answers one request per connection the way the client in
 * Brimeto.Callarel.Authentication.Client expects. It reads one protected request line, answers
 * with one protected line and then reads the client's acknowledgement. Users are held in memory:
 * a signed-in user gets its profile and token as JSON, a signed-out user gets
 * "UserIsLoggedOutException", and a user it does not know gets a "Failed" text.
 */
using System.Collections.Concurrent;
using System.IO.Pipes;
using System.Text;
using System.Text.Json;
using Brimeto.Callarel.Authentication.Abstractions;

namespace NamedPipeAuthenticator;

public sealed class NamedPipeAuthenticatorServer : IAsyncDisposable
{
    private sealed record User(string Id, string EmailAddress, string GivenName, string FamilyName, string Token, DateTimeOffset ExpiresOn, bool SignedIn);

    private readonly string _pipeName;
    private readonly IProtectData _dataProtector;
    private readonly string _authenticatorId = Guid.NewGuid().ToString();
    private readonly ConcurrentDictionary<string, User> _users = new();
    private readonly CancellationTokenSource _stop = new();
    private Task _listening = Task.CompletedTask;
    private int _requestCount;

    public NamedPipeAuthenticatorServer(string pipeName, IProtectData dataProtector)
    {
        _pipeName = pipeName;
        _dataProtector = dataProtector;
    }

    /// <summary>The number of request lines answered so far.</summary>
    public int RequestCount => _requestCount;

    public void SignIn(string userId, string emailAddress, string givenName, string familyName, string token, DateTimeOffset expiresOn)
    {
        _users[userId] = new User(userId, emailAddress, givenName, familyName, token, expiresOn, true);
    }

    public void SignOut(string userId)
    {
        if (_users.TryGetValue(userId, out var user))
        {
            _users[userId] = user with { SignedIn = false, Token = string.Empty };
        }
    }

    public void Forget(string userId)
    {
        _users.TryRemove(userId, out _);
    }

    public void Start()
    {
        _listening = ListenAsync(_stop.Token);
    }

    public async ValueTask DisposeAsync()
    {
        _stop.Cancel();
        try
        {
            await _listening;
        }
        catch (OperationCanceledException)
        {
        }
        _stop.Dispose();
    }

    private async Task ListenAsync(CancellationToken cancellationToken)
    {
        while (!cancellationToken.IsCancellationRequested)
        {
            await using var server = new NamedPipeServerStream(_pipeName, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
            await server.WaitForConnectionAsync(cancellationToken);
            try
            {
                await ServeAsync(server, cancellationToken);
            }
            catch (IOException)
            {
                // The client went away mid-exchange; wait for the next one.
            }
        }
    }

    private async Task ServeAsync(Stream pipe, CancellationToken cancellationToken)
    {
        var encoding = new UTF8Encoding(false);
        using var reader = new StreamReader(pipe, encoding, false, 4096, leaveOpen: true);
        using var writer = new StreamWriter(pipe, encoding, 4096, leaveOpen: true);

        var line = await reader.ReadLineAsync(cancellationToken);
        if (line == null)
        {
            // A connectivity check connects and leaves without a request.
            return;
        }

        Interlocked.Increment(ref _requestCount);
        await writer.WriteLineAsync(_dataProtector.Protect(Answer(line)));
        await writer.FlushAsync(cancellationToken);
        await reader.ReadLineAsync(cancellationToken);
    }

    private string Answer(string line)
    {
        AuthenticatorRequest request;
        try
        {
            request = JsonSerializer.Deserialize<AuthenticatorRequest>(_dataProtector.Unprotect(line));
        }
        catch (Exception ex)
        {
            return "Exception: " + ex.Message;
        }

        if (!_users.TryGetValue(request.UserId ?? string.Empty, out var user))
        {
            return "Failed: user " + request.UserId + " is not known to this authenticator";
        }
        if (!user.SignedIn)
        {
            return "UserIsLoggedOutException";
        }

        return JsonSerializer.Serialize(new
        {
            AuthenticatorId = _authenticatorId,
            user.Id,
            user.EmailAddress,
            user.GivenName,
            user.FamilyName,
            AccessToken = new { user.Token, user.ExpiresOn }
        });
    }
}
