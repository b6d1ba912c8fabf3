/*
 * Derives from Exception and not from CameraException, so a handler for CameraException will not
 * catch it. It carries only a message and an optional inner exception.
 */
using System;
using System.Runtime.Serialization;

namespace RenreVia.Base
{
    [Serializable]
    public class CameraNotSupportedException : Exception
    {
        public CameraNotSupportedException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        public CameraNotSupportedException(string message, Exception innerException) : base(message, innerException)
        {
        }

        public CameraNotSupportedException(string message) : base(message)
        {
        }
    }
}
