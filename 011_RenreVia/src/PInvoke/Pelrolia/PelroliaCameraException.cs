/*
 * Wraps a numeric Pelrolia error code in a serializable camera exception, and can build a message
 * naming the failing call and its arguments. That message is the code in hexadecimal, a line
 * break, then the method name with name=value pairs taken from the method's reflected parameter
 * list.
 */
namespace PInvoke.Pelrolia
{
    using System;
    using System.Text;
    using System.Runtime.Serialization;
    using System.Reflection;
    using System.Linq;

    [Serializable]
    public class PelroliaCameraException : RenreVia.Base.CameraException
    {
        public int ErrorCode { get; set; }

        public PelroliaCameraException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        public PelroliaCameraException(int errorCode) : base(errorCode.ToString())
        {
            this.ErrorCode = errorCode;
        }

        public PelroliaCameraException(int errorCode, MethodBase callingMethod, object[] parameters) : base(CreateMessage(errorCode, callingMethod, parameters))
        {
            this.ErrorCode = errorCode;
        }

        private static string CreateMessage(int errorCode, MethodBase callingMethod, object[] parameters)
        {
            StringBuilder message = new StringBuilder();
            message.AppendLine("Error '" + errorCode.ToString("X") + "' from call to ");
            message.Append("Pelrolia." + callingMethod.Name + "(");
            bool anyParameter = false;
            // Zip pairs each declared parameter name with the passed value in order and stops at
            // the shorter sequence, so extra or missing values are silently dropped.
            foreach(var parameter in callingMethod.GetParameters().Select(x => x.Name).Zip(parameters, (s, o) => string.Format("{0}={1}, ", s, o)))
            {
                message.Append(parameter);
                anyParameter = true;
            }
            if (anyParameter)
            {
                // Each pair ends in ", ", so the last two characters are trimmed; with code 26 and
                // one parameter x=5 this gives "Error '1A'..." then "Pelrolia.M(x=5)".
                message.Remove(message.Length-2, 2);
            }
            message.Append(")");
            return message.ToString();
        }

        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if (info == null)
            {
                throw new ArgumentNullException("info");
            }
            // ErrorCode is written under the key "ErrorCode" before the base data.
            info.AddValue("ErrorCode", this.ErrorCode);
            base.GetObjectData(info, context);
        }
    }
}
