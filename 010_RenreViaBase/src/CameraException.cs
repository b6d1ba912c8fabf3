/*
 * An exception that carries an error code, either int or string, and can build its message from
 * the calling method's name, its parameter names and the values passed in. Serialization stores
 * the code alongside the base exception state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security.Permissions;
using System.Text;

namespace RenreVia.Base
{
    [Serializable]
    public class CameraException : Exception
    {
        public object ErrorCode { get; set; }

        public CameraException(SerializationInfo info, StreamingContext context) : base(info, context) { }

        public CameraException(string message, Exception innerException) : base(message, innerException) { }

        public CameraException(string message) : base(message) { }

        /// <summary>
        /// The message is the code in decimal, while ErrorCode keeps the int itself.
        /// </summary>
        public CameraException(int errorCode) : base(errorCode.ToString())
        {
            this.ErrorCode = errorCode;
        }

        /// <summary>
        /// The message shows the code in hexadecimal, e.g. 255 becomes "FF", while ErrorCode keeps
        /// the int.
        /// </summary>
        public CameraException(int errorCode, MethodBase callingMethod, params object[] parameters)
            : base(CreateMessage(errorCode.ToString("X"), callingMethod, parameters))
        {
            this.ErrorCode = errorCode;
        }

        public CameraException(string errorCode, MethodBase callingMethod, params object[] parameters)
            : base(CreateMessage(errorCode, callingMethod, parameters))
        {
            this.ErrorCode = errorCode;
        }

        private static string CreateMessage(string errorCode, MethodBase callingMethod, object[] parameters)
        {
            var sb = new StringBuilder();
            sb.AppendLine($"Error '{errorCode}' from call to ");
            // A method with no declaring type gives an empty name before the dot.
            sb.Append(callingMethod.DeclaringType?.Name).Append('.').Append(callingMethod.Name).Append('(');
            var names = callingMethod.GetParameters().Select(x => x.Name).ToList();
            // Zip stops at the shorter sequence, so unmatched names or values are left out.
            foreach(var s in names.Zip(parameters, (s, o) => $"{s}={o}, "))
            { sb.Append(s); }
            // Both lists non-empty means at least one pair was written, so the trailing ", " is
            // trimmed, giving e.g. "Open(port=3)".
            if (names.Any() && parameters.Any())
            {
                sb.Remove(sb.Length - 2, 2);
            }
            sb.Append(")");
            return sb.ToString();
        }

        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if (info == null)
            {
                throw new ArgumentNullException(nameof(info));
            }
            info.AddValue("ErrorCode", this.ErrorCode);
            base.GetObjectData(info, context);
        }
    }
}
