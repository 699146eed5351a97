/*
 * Hands out user authentication info, serving a per-user cache while the token is neither near
 * expiry nor older than the configured refresh interval. Otherwise it fetches from the service
 * through one pipe client per user and pipe. Fetches run one at a time behind a single-slot
 * semaphore and check the cache again after entry, so callers that waited reuse a fresh result.
 * Each fetch gets up to three attempts with growing delays. Logged-out and empty-token results
 * clear the user's cache, and a final failure falls back to a still-valid cached value before
 * rethrowing.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;
using System.Text.Json;
using Microsoft.Extensions.Logging;
using Brimeto.Callarel.Authentication.Abstractions;

namespace Brimeto.Callarel.Authentication.Client;

public class NamedPipeAuthenticatorClientManager : IGetUserAuthInfo, IDisposable
{
    /// <summary>
    /// Keyed by "userId|pipeName". Entries are never removed, so each client keeps its
    /// authenticator id for the manager's lifetime.
    /// </summary>
    private readonly ConcurrentDictionary<string, NamedPipeAuthenticatorClient> _authenticatorClients = new();
    private readonly string _applicationName;
    private readonly bool _isStaging;
    private readonly string _clientId;
    private readonly IProtectData _dataProtector;
    private readonly ILogger? _logger;
    private readonly SemaphoreSlim _semaphore = new(1, 1);
    /// <summary>
    /// This dictionary and the next are keyed by user id and are written only while the semaphore
    /// is held; writes and the fast path also lock on this dictionary.
    /// </summary>
    private readonly Dictionary<string, IUserAuthInfo> _cachedAuthInfo = new();
    private readonly Dictionary<string, DateTime> _lastTokenRefreshTime = new();
    private readonly TimeSpan _tokenRefreshInterval;
    private readonly Func<string, string> _pipeNameForUserKey;
    private readonly string[]? _scopes;
    private readonly int _timeoutMs;
    /// <summary>
    /// One flag for all users: set by the first timeout so the error is logged once, and cleared by
    /// any successful fetch.
    /// </summary>
    private bool _namedPipeUnavailableLogged;

    public NamedPipeAuthenticatorClientManager(string applicationName, bool isStaging, string clientId, int refreshTokenAfterMinutes, IProtectData dataProtector, ILogger? logger, Func<string, string> pipeNameForUserKey, string[]? scopes = null, int timeoutMs = 10000)
    {
        this._logger = logger;
        _applicationName = applicationName;
        _isStaging = isStaging;
        _clientId = clientId;
        _dataProtector = dataProtector;
        // Zero or negative minutes make every cached token due for refresh, so each call goes to
        // the pipe.
        _tokenRefreshInterval = TimeSpan.FromMinutes(refreshTokenAfterMinutes);
        _pipeNameForUserKey = pipeNameForUserKey ?? throw new ArgumentNullException(nameof(pipeNameForUserKey));
        _scopes = scopes;
        _timeoutMs = timeoutMs;
    }

    /// <summary>
    /// Only the semaphore is released; pipe clients open and dispose their stream within each
    /// request.
    /// </summary>
    public void Dispose()
    {
        _semaphore.Dispose();
    }

    /// <summary>
    /// A token is usable if it has text, expires more than five minutes from now, and was fetched
    /// no longer ago than the refresh interval. Example with a 30-minute interval: a token fetched
    /// at 10:00 and expiring at 11:00 is usable at 10:20 but not at 10:31. One expiring at 10:24
    /// stops being usable after 10:19.
    /// </summary>
    private bool IsTokenValid(IUserAuthInfo authInfo, string userId)
    {
        if (authInfo?.AccessToken == null || string.IsNullOrEmpty(authInfo.AccessToken.Token))
        {
            return false;
        }

        bool isExpired = authInfo.AccessToken.ExpiresOn <= DateTime.UtcNow.AddMinutes(5);
        bool needsRefresh = false;
        
        // With no recorded fetch time, only the expiry check decides.
        if (_lastTokenRefreshTime.TryGetValue(userId, out var lastRefresh))
        {
            needsRefresh = DateTime.UtcNow - lastRefresh > _tokenRefreshInterval;
            if (needsRefresh)
            {
                _logger?.LogDebug($"Token for user {userId} needs refresh: {_tokenRefreshInterval.TotalMinutes} minutes since last refresh");
            }
        }

        if (isExpired)
        {
            _logger?.LogDebug($"Token for user {userId} needs refresh: expires soon at {authInfo.AccessToken.ExpiresOn}");
        }

        return !isExpired && !needsRefresh;
    }

    public async Task<IUserAuthInfo> GetUserAuthInfoAsync(string userId, string windowsUserKey)
    {
        // This token bounds the wait for the semaphore; a call that waits too long throws
        // OperationCanceledException from WaitAsync. Each attempt runs on the client's own
        // timeouts, so a timed-out attempt is retried below.
        using var cts = new CancellationTokenSource(TimeSpan.FromMilliseconds(_timeoutMs));

        // Fast path for a usable cached token, without waiting on the semaphore.
        lock (_cachedAuthInfo)
        {
            if (_cachedAuthInfo.TryGetValue(userId, out var fastCachedAuthInfo) && IsTokenValid(fastCachedAuthInfo, userId))
            {
                return fastCachedAuthInfo;
            }
        }

        await _semaphore.WaitAsync(cts.Token);
        try
        {
            // Checked again under the lock because another caller may have fetched while this one
            // waited.
            if (_cachedAuthInfo.TryGetValue(userId, out var cachedAuthInfo) && IsTokenValid(cachedAuthInfo, userId))
            {
                return cachedAuthInfo;
            }

            string pipeName = _pipeNameForUserKey(windowsUserKey);
            string key = userId + "|" + pipeName;

            // This GetOrAdd overload takes a ready value, so a new client is constructed on every
            // call even when one exists; the stored client wins and the new one is dropped.
            var _authenticatorClient = _authenticatorClients.GetOrAdd(key, new NamedPipeAuthenticatorClient(pipeName, _applicationName, _isStaging, _clientId, userId, _dataProtector, scopes: _scopes, timeoutMs: _timeoutMs));

            int retryCount = 0;
            while (retryCount < 3)
            {
                // Waits 0, 100 and 200 ms before attempts one, two and three.
                await Task.Delay(100 * retryCount); // backoff 
                try
                {
                    var authInfo = await _authenticatorClient.GetUserAuthInfoAsync(CancellationToken.None);
                    _namedPipeUnavailableLogged = false; // Reset the flag on successful connection
                    // Thrown inside the try, so the general catch logs it and retries like any
                    // other failure.
                    if (authInfo.Id != userId)
                    {
                        _logger?.LogError("NamedPipeAuthenticatorClientManager.GetUserAuthInfoAsync - authInfo.UserId " + authInfo.Id + " does not match userId " + userId);
                        throw new UserIdRequestedDoesNotMatchUserIdReturnedException("UserId requested " + userId + " does not match UserId returned " + authInfo.Id);
                    }

                    // An empty token clears the user's cache and is also retried through the
                    // general catch.
                    if(string.IsNullOrEmpty(authInfo.AccessToken.Token))
                    {
                        _logger?.LogInformation("NamedPipeAuthenticatorClientManager.GetUserAuthInfoAsync - authInfo.AccessToken.Token is null or empty for userId " + userId);
                        lock (_cachedAuthInfo)
                        {
                            _cachedAuthInfo.Remove(userId);
                            _lastTokenRefreshTime.Remove(userId);
                        }
                        throw new TokenIsNullOrEmptyException("Token is null or empty for userId " + userId);
                    }

                    lock (_cachedAuthInfo)
                    {
                        _cachedAuthInfo[userId] = authInfo;
                        _lastTokenRefreshTime[userId] = DateTime.UtcNow;
                    }
                    
                    return authInfo;
                }
                catch (TimeoutException)
                {
                    if (!_namedPipeUnavailableLogged)
                    {
                        _namedPipeUnavailableLogged = true;
                        _logger?.LogError("TimeoutException in NamedPipeAuthenticatorClientManager.GetUserAuthInfoAsync - NamedPipe is not available");
                    }

                    // retryCount starts at 0 and is incremented in finally, so this throws only on
                    // the third attempt; earlier attempts loop again.
                    if (retryCount > 1)
                    {
                        throw new NamedPipeNotAvailableException("NamedPipeAuthenticator is not available after 3 retries");
                    }
                }
                catch (JsonException ex)
                {
                    _logger?.LogError(ex, "JsonException in NamedPipeAuthenticatorClientManager.GetUserAuthInfoAsync");

                    if (retryCount > 1)
                    {
                        throw new UnableToDecryptMessageFromNamedPipeException("Unable to decrypt message from NamedPipeAuthenticator");
                    }
                }
                catch (Exception ex)
                {
                    // Being logged out is not retried: the user's cache entries are cleared and
                    // the exception is rethrown at once.
                    if (ex is UserIsLoggedOutException)
                    {
                        lock (_cachedAuthInfo)
                        {
                            _cachedAuthInfo.Remove(userId);
                            _lastTokenRefreshTime.Remove(userId);
                        }
                        _logger?.LogDebug(ex,"UserIsLoggedOutException in NamedPipeAuthenticatorClientManager.GetUserAuthInfoAsync");
                        
                        throw;
                    }
                    _logger?.LogError(ex,"Exception in NamedPipeAuthenticatorClientManager.GetUserAuthInfoAsync");
                    
                    if (retryCount > 1)
                    {
                        // On the last attempt a cached token that has not yet expired is
                        // returned (its refresh interval has passed, or it would have been served
                        // above); otherwise the original exception is rethrown.
                        if (_cachedAuthInfo.TryGetValue(userId, out var retryCachedAuthInfo) && !string.IsNullOrEmpty(retryCachedAuthInfo?.AccessToken?.Token) && retryCachedAuthInfo.AccessToken.ExpiresOn > DateTime.UtcNow.AddMinutes(5))
                        {
                            return retryCachedAuthInfo;
                        }
                        throw;
                    }
                }
                finally
                {
                    retryCount++;
                }
            }
        }
        finally
        {
            _semaphore.Release();
        }
        
        return null;
    }
}
