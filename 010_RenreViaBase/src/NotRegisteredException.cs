/*
 * An exception with a message and an optional inner exception, plus the constructor that
 * serialization uses to rebuild it from SerializationInfo.
 */
using System;

namespace RenreVia.Base
{
    [Serializable]
    public class NotRegisteredException : Exception
    {
        public NotRegisteredException(string message) : base(message)
        {
            
        }

        public NotRegisteredException(string message, Exception innerException) : base(message, innerException)
        {
        }

        public NotRegisteredException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }
    }
}
