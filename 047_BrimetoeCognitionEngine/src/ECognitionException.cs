/*
 * Exception type for failures the native engine reports. It adds no members, and the protected
 * serialization constructor works with the Serializable attribute so instances can be serialized.
 */
using System;
using System.Runtime.Serialization;

namespace Brimeto.eCognition.Engine
{
    [Serializable]
    public class ECognitionException : Exception
    {
        public ECognitionException() : base() { }
        public ECognitionException(string message) : base(message) { }
        public ECognitionException(string message, Exception inner) : base(message, inner) { }
        protected ECognitionException(
            SerializationInfo serializationInfo,
            StreamingContext streamingContext) : base(serializationInfo, streamingContext) { }
    }
}
