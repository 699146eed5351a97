/*
 * Failures of the named-pipe authenticator client.
 */
using System;

namespace Brimeto.Callarel.Authentication.Abstractions;

/// <summary>
/// Every exception here derives straight from Exception and has only a message constructor, so
/// callers tell these failures apart by type alone.
/// </summary>
public class UnableToDecryptMessageFromNamedPipeException : Exception
{
    public UnableToDecryptMessageFromNamedPipeException(string message) : base(message) { }
}

public class UnknownNamedPipeAuthenticatorException : Exception
{
    public UnknownNamedPipeAuthenticatorException(string message) : base(message) { }
}

public class UserIsLoggedOutException : Exception
{
    public UserIsLoggedOutException(string message) : base(message) { }
}

public class NamedPipeNotAvailableException : Exception
{
    public NamedPipeNotAvailableException(string message) : base(message) { }
}

/// <summary>
/// AuthenticatorRequest carries a UserId; this type's name speaks of a requested user id that
/// differs from the returned one.
/// </summary>
public class UserIdRequestedDoesNotMatchUserIdReturnedException : Exception
{
    public UserIdRequestedDoesNotMatchUserIdReturnedException(string message) : base(message) { }
}

public class TokenIsNullOrEmptyException : Exception
{
    public TokenIsNullOrEmptyException(string message) : base(message) { }
}
