using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;

// ReSharper disable once CheckNamespace
namespace RenreVia.Base.Utilities
{
    /// <summary>
    /// The older tracing calls, kept for the code that uses them; everything goes to the Logger
    /// log file, with the location of the code that called Tracer.
    /// </summary>
    public static class Tracer
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Trace(LogLevel level, string message)
        {
            Logger.LogFromCaller(level, message, 1);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Trace(LogLevel level, string format, params object[] args)
        {
            Logger.LogFromCaller(level, string.Format(format, args), 1);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void TraceImpl(LogLevel level, string message)
        {
            Logger.LogFromCaller(level, message, 1);
        }

        /// <summary>
        /// Logs "Started Type.Method" for the calling method
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void TraceStart(LogLevel level = LogLevel.Debug)
        {
            TraceStartEnd(level, "Started");
        }

        /// <summary>
        /// Logs "Ended Type.Method" for the calling method
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void TraceEnd(LogLevel level = LogLevel.Debug)
        {
            TraceStartEnd(level, "Ended");
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void TraceEnd(LogLevel level, string message)
        {
            TraceStartEnd(level, "Ended (" + message + ")");
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void TraceStartEnd(LogLevel level, string message)
        {
            // Frame 0 is this method, 1 the public TraceStart/TraceEnd, 2 the traced method.
            var method = new StackTrace(2, false).GetFrame(0)?.GetMethod();
            var name = method == null ? "" : " " + method.DeclaringType?.Name + "." + method.Name;
            Logger.LogFromCaller(level, message + name, 2);
        }

        /// <summary>
        /// Logs the exception, its stack trace and inner exceptions as an error
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void TraceException(string action, Exception e)
        {
            Logger.ExceptionFromCaller(LogLevel.Error, e, action, 1);
        }

        /// <summary>
        /// Logs a warning from a format whose {0} is the exception's message and whose later
        /// placeholders are args.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void TraceWarningExceptionMessage(string format, Exception e, params object[] args)
        {
            var all = new object[] { e.Message }.Concat(args ?? new object[0]).ToArray();
            Logger.LogFromCaller(LogLevel.Warning, string.Format(format, all), 1);
        }

        public static void Flush()
        {
            Logger.Flush();
        }

        public static string GetAllTraceText()
        {
            return Logger.GetAllLogText();
        }
    }
}
