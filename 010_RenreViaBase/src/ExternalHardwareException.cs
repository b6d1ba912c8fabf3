/*
 * Wraps another exception, reusing its message and keeping it as InnerException. A null argument
 * fails when its Message is read.
 */
using System;

namespace RenreVia.Base
{
    [Serializable]
    public class ExternalHardwareException : Exception
    {
        public ExternalHardwareException(Exception innerException) : base(innerException.Message, innerException)
        {
            
        }

        public ExternalHardwareException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }
    }
}
