/*
 * Reports a failed device connection. It keeps the device name with either a message or a wrapped
 * exception whose message it reuses.
 */
using System;

namespace RenreVia.Base
{
    [Serializable]
    public class FailedToConnectException : Exception
    {
        public string DeviceName { get; }

        public FailedToConnectException(string deviceName, string message) : base(message)
        {
            DeviceName = deviceName;
        }

        public FailedToConnectException(string deviceName, Exception innerException) : base(innerException.Message, innerException)
        {
            DeviceName = deviceName;
        }

        /// <summary>
        /// Deserialization reads only the base exception data, so DeviceName stays null here.
        /// </summary>
        public FailedToConnectException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }
    }
}
