/*
 * Exception type for invalid trigger conditions; its four constructors follow the standard
 * serializable exception pattern.
 */
using System;
using System.Runtime.Serialization;

namespace Brimeto.Rw.Plugins.ScannerPlugins
{
    [Serializable]
    public class InvalidTriggerException : Exception
    {
        public InvalidTriggerException()
        {
        }

        public InvalidTriggerException(string message) : base(message)
        {
        }

        public InvalidTriggerException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Rebuilds the exception from serialized data, which [Serializable] exceptions need when
        /// they are deserialized.
        /// </summary>
        protected InvalidTriggerException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
