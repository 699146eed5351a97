using System;

namespace Brimeto.Callarel.DesktopApps.Core
{
    /// <summary>
    /// Represents an exception that occurs when. attempting to retrieve the current Windows user.
    /// </summary>
    public class WindowsUserException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the WindowsUserException class.
        /// </summary>
        public WindowsUserException()
        { }

        /// <summary>
        /// Initializes a new instance of the WindowsUserException class with a specified error message.
        /// </summary>
        /// <param name="message"></param>
        public WindowsUserException(string message)
            : base(message)
        { }

        /// <summary>
        /// Initializes a new instance of the WindowsUserException class with a specified error message
        /// and a reference to the inner exception that is the cause of this exception.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="inner"></param>
        public WindowsUserException(string message, Exception inner)
            : base(message, inner)
        { }

        /// <summary>
        /// Initializes a new instance of the WindowsUserException class with a specified inner exception.
        /// </summary>
        /// <param name="inner"></param>
        public WindowsUserException(Exception inner) : base(inner.Message, inner)
        { }
    }
}
