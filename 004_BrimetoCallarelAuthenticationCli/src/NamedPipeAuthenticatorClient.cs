/*
 * Performs one request and response exchange with the authentication service over a local named
 * pipe. It connects, writes one protected request line and reads one response line. It then
 * unprotects the response and writes back either an acknowledgement or an error line before
 * closing. GetUserAuthInfoAsync screens the decrypted text for failure markers and deserializes
 * the rest into user details. The authenticator id from each successful response is kept and sent
 * with the next request, so every call on an instance depends on the result of the call before it.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Security.Principal;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using Brimeto.Callarel.Authentication.Abstractions;

namespace Brimeto.Callarel.Authentication.Client;

public class NamedPipeAuthenticatorClient
{
    private string _username;
    private string _pipeName;
    private bool _isStaging;
    private string _clientId;
    private string _userId;
    private IProtectData _dataProtector;
    /// <summary>
    /// Starts empty and is replaced after every deserialized response; a JSON null response resets
    /// it to empty.
    /// </summary>
    private string _authenticatorId;
    /// <summary>
    /// Optional token and email are forwarded as given in every request, and this class never
    /// changes them.
    /// </summary>
    private string? _accessToken;
    private string? _email;
    private string[] _scopes;
    private readonly int _timeoutMs;

    public NamedPipeAuthenticatorClient(string pipeName, string applicationName, bool isStaging, string clientId, string userId, IProtectData dataProtector, string? token = null, string? email = null, string[] scopes = null, int timeoutMs = 10000 )
    {
        _pipeName = pipeName;
        _username = applicationName;
        _isStaging = isStaging;
        _clientId = clientId;
        _userId = userId;
        _dataProtector = dataProtector;
        _accessToken = token;
        _email = email;
        _scopes = scopes;
        _authenticatorId = string.Empty;
        _timeoutMs = timeoutMs;
    }

    public string UserId
    {
        get
        {
            return _userId;
        }
    }

    /// <summary>
    /// The timeout is applied twice: once to the connect and again as a fresh budget for flushing
    /// and reading. A single call can therefore take up to about twice the value.
    /// </summary>
    private async Task<string> SendRequest(int timeout, CancellationToken callerToken)
    {
        // The impersonation level lets the server act with this caller's Windows identity.
        var pipeClientStream = new NamedPipeClientStream(".", _pipeName, PipeDirection.InOut, PipeOptions.Asynchronous, TokenImpersonationLevel.Impersonation);
        try
        {
            // ConnectAsync(int) throws TimeoutException when no server accepts in time; it is
            // raised outside the inner catch and propagates as is.
            await pipeClientStream.ConnectAsync(timeout, callerToken);
            using var cts = CancellationTokenSource.CreateLinkedTokenSource(callerToken);
            cts.CancelAfter(timeout);
            var cancellationToken = cts.Token;
            
            try
            {
                // Writing without a byte order mark keeps the first line the server reads free of
                // BOM bytes. leaveOpen lets the reader and writer be disposed without closing the
                // pipe, which is disposed once in finally.
                var encoder = new UTF8Encoding(false);
                using var writer = new StreamWriter(pipeClientStream, encoder, bufferSize: 4096, leaveOpen: true);
                using var reader = new StreamReader(pipeClientStream, encoder, detectEncodingFromByteOrderMarks: false, bufferSize: 4096, leaveOpen: true);
                
                var message = _dataProtector.ProtectDataToAuthenticator(_authenticatorId, _username, _isStaging, _userId, _clientId, _accessToken, _email, _scopes);
                // WriteLineAsync takes no token here, so only the flush and the read observe the
                // timeout.
                await writer.WriteLineAsync(message);
                await writer.FlushAsync(cancellationToken);
                
                // A null line means the server closed its end without replying.
                var standardResponseLine = await reader.ReadLineAsync(cancellationToken);

                if (standardResponseLine == null)
                {
                    await writer.WriteLineAsync("null returned from named pipe");
                    await writer.FlushAsync(cancellationToken);
                    throw new UnableToDecryptMessageFromNamedPipeException("No response received from named pipe");
                }

                var decryptedInfo = _dataProtector.ReadFromAuthenticator(standardResponseLine);
                if (string.IsNullOrEmpty(decryptedInfo))
                {
                    await writer.WriteLineAsync("string returned from named pipe is unable to be decrypted: " + standardResponseLine);
                    await writer.FlushAsync(cancellationToken);
                    throw new UnableToDecryptMessageFromNamedPipeException("Unable to decrypt message from named pipe: " + standardResponseLine);
                }
                
                // The acknowledgement is written only for a response that decrypted to non-empty
                // text, and the text is returned after it is flushed.
                await writer.WriteLineAsync("Done");
                await writer.FlushAsync(cancellationToken);
                
                return decryptedInfo;
            }
            catch (OperationCanceledException) when (cts.IsCancellationRequested && !callerToken.IsCancellationRequested)
            {
                throw new TimeoutException($"Named pipe operation timed out after {timeout}ms");
            }
        }
        finally
        {
            if (pipeClientStream != null)
            {
                await pipeClientStream.DisposeAsync();
            }
        }
    }

    public async Task<IUserAuthInfo> GetUserAuthInfoAsync(CancellationToken cancellationToken)
    {
        NamedPipeUserAuthInfo userAuthInfo = null;

        string responseLine = await SendRequest(_timeoutMs, cancellationToken);
        
        // The generic failure check runs first, so a line containing both "Failed" and
        // "UserIsLoggedOutException" is reported as unknown. SendRequest throws instead of
        // returning null or empty text.
        if (responseLine == null || responseLine.Contains("Failed") || responseLine.StartsWith("Exception:"))
        {
            throw new UnknownNamedPipeAuthenticatorException("Unknown error: " + responseLine);
        }
        
        if (responseLine.Contains("UserIsLoggedOutException"))
        {
            throw new UserIsLoggedOutException("User is logged out of the NamedPipeAuthenticator.");
        }

        // The converter maps the interface-typed AccessToken property to NamedPipeAccessToken,
        // because an interface cannot be instantiated.
        var options = new JsonSerializerOptions
        {
            Converters =
            {
                new InterfaceConverter<IAccessToken, NamedPipeAccessToken>()
            }
        };
        
        // Malformed JSON throws JsonException. A literal JSON null returns null to the caller and
        // clears the stored authenticator id.
        userAuthInfo = JsonSerializer.Deserialize<NamedPipeUserAuthInfo>(responseLine, options);
        _authenticatorId = userAuthInfo?.AuthenticatorId ?? string.Empty;

        return userAuthInfo;
    }
}
