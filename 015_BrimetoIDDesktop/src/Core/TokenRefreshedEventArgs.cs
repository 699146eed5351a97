/*
 * Identity core (Brimeto.ID): raised when a token provider has renewed its tokens with the
 * refresh token.
 */
using System;

namespace Brimeto.ID
{
    public class TokenRefreshedEventArgs : EventArgs
    {
    }
}
