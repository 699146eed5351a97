using System;

namespace Brimeto.ID.Desktop
{
    /// <summary>
    /// Exception that indicates authentication is required
    /// </summary>
    public class AuthenticationException : Exception
    {
        /// <summary>
        /// Creates an instance of <see cref="AuthenticationException"/>
        /// </summary>
        /// <param name="message">The message</param>
        public AuthenticationException(string message) : base(message)
        {
        }

        /// <summary>
        /// Creates an instance of <see cref="AuthenticationException"/>
        /// </summary>
        /// <param name="message">The message</param>
        /// <param name="innerException">The inner exception</param>
        public AuthenticationException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
