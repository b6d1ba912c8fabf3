using System;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;

// ReSharper disable once CheckNamespace
namespace RenreVia.Base.Utilities
{
    /// <summary>
    /// Stands in front of a MarshalByRefObject and writes every call made through it to the log
    /// as a verbose message of the given type (arguments, result or exception, and time taken),
    /// then passes the call on to the real object.
    /// </summary>
    public class LoggingProxy : RealProxy
    {
        private readonly MarshalByRefObject _target;
        private readonly VerboseType _type;

        public LoggingProxy(MarshalByRefObject target, VerboseType type) : base(target.GetType())
        {
            _target = target;
            _type = type;
        }

        public override IMessage Invoke(IMessage msg)
        {
            var call = (IMethodCallMessage)msg;
            var method = call.MethodBase;
            var location = _target.GetType().Name;
            var args = call.Args.ToArray();
            Logger.VerboseLocation(_type, location, () => $"Calling {method.Name}({Describe(args)})");
            var started = DateTime.UtcNow;
            try
            {
                var result = method.Invoke(_target, args);
                Logger.VerboseLocation(_type, location,
                    () => $"{method.Name} returned {Describe(result)} after {(DateTime.UtcNow - started).TotalMilliseconds:F1}ms");
                return new ReturnMessage(result, args, args.Length, call.LogicalCallContext, call);
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                var inner = e.InnerException;
                Logger.VerboseLocation(_type, location,
                    () => $"{method.Name} threw {inner.GetType().Name} : {inner.Message} after {(DateTime.UtcNow - started).TotalMilliseconds:F1}ms");
                return new ReturnMessage(inner, call);
            }
        }

        private static string Describe(object[] args) => string.Join(", ", args.Select(Describe));

        private static string Describe(object value) => value == null ? "null" : value is string s ? "\"" + s + "\"" : value.ToString();
    }
}
