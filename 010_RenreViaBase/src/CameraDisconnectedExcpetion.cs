/*
 * Exception type for a lost camera connection. It adds no state and passes every constructor's
 * arguments straight to CameraException, including the error-code forms that also take the calling
 * method and its arguments.
 */
using System;
using System.Reflection;
using System.Runtime.Serialization;

namespace RenreVia.Base
{
    [Serializable]
    public class CameraDisconnectedExcpetion : CameraException
    {
        /// <summary>
        /// Deserialisation constructor, needed so a Serializable exception can be rebuilt from
        /// SerializationInfo.
        /// </summary>
        public CameraDisconnectedExcpetion(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        public CameraDisconnectedExcpetion(string message, Exception innerException) : base(message, innerException)
        {
        }

        public CameraDisconnectedExcpetion(string message) : base(message)
        {
        }

        public CameraDisconnectedExcpetion(int errorCode) : base(errorCode)
        {
        }

        public CameraDisconnectedExcpetion(int errorCode, MethodBase callingMethod, params object[] parameters) : base(
            errorCode, callingMethod, parameters)
        {
        }

        public CameraDisconnectedExcpetion(string errorCode, MethodBase callingMethod, params object[] parameters) : base(
            errorCode, callingMethod, parameters)
        {
        }
    }
}
