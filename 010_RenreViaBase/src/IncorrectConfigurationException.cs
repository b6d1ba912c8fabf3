/*
 * Reports a device configuration problem. It carries the device name with either a message or a
 * wrapped exception whose message it reuses; a null wrapped exception fails when Message is read.
 */
using System;

namespace RenreVia.Base
{
    [Serializable]
    public class IncorrectConfigurationException : Exception
    {
        public string DeviceName { get; }

        public IncorrectConfigurationException(string deviceName, string message) : base(message)
        {
            DeviceName = deviceName;
        }

        public IncorrectConfigurationException(string deviceName, Exception innerException) : base(innerException.Message, innerException)
        {
            DeviceName = deviceName;
        }

        /// <summary>
        /// Only base exception data is restored, so DeviceName is null after deserialization.
        /// </summary>
        public IncorrectConfigurationException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }
    }
}
