using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;

// ReSharper disable once CheckNamespace
namespace RenreVia.Base.Utilities
{
    /// <summary>
    /// Lets a plain string bind to the overload taking this type while an interpolated string binds
    /// to the FormattableString overload.
    /// </summary>
    public class StringIfNotFormattableStringAdapter
    {
        public string String { get; }

        public StringIfNotFormattableStringAdapter(string s)
        {
            String = s;
        }

        public static implicit operator StringIfNotFormattableStringAdapter(string s) => new StringIfNotFormattableStringAdapter(s);
        /// <summary>
        /// Reached only when a method takes this type but has no FormattableString overload, and it
        /// fails loudly rather than formatting in the current culture.
        /// </summary>
        public static implicit operator StringIfNotFormattableStringAdapter(FormattableString fs) => throw new InvalidOperationException("Missing FormattableString overload of method taking this type as argument");
    }

    
    
    /// <summary>
    /// Log class to provide simple data logging
    /// </summary>
    public static class Logger
    {
        private static readonly StringBuilder _pendingText = new StringBuilder();
        private static readonly LogFileWriter _writer = new LogFileWriter();
        /// <summary>
        /// Creation is lazy so the persisted setting is not read while Logger's static fields are
        /// still being set up, since PersistedEnum may log.
        /// </summary>
        private static readonly Lazy<PersistedEnum<VerboseType>> _verboseLogging = new Lazy<PersistedEnum<VerboseType>>(
            () => new PersistedEnum<VerboseType>("Logging.VerboseTypes", VerboseType.None));
        public static event EventHandler<LogEventArgs> OnLog;

        public static void SetVerboseLoggingTypes(VerboseType types)
        {
            _verboseLogging.Value.Value = types;
        }

        public static VerboseType GetVerboseLoggingTypes()
        {
            return _verboseLogging.Value;
        }
        
        public static string LogFileName => _writer.FileName;

        /// <summary>
        /// Wraps the given target in a LoggingProxy that will write messages out to the log file as
        /// methods get called. This can be used to assist diagnostics where a DLL is suspected.
        /// </summary>
        /// <typeparam name="T">The type to wrap - must derive from MarshalByRefObject</typeparam>
        /// <param name="target">The target object to wrap</param>
        /// <param name="type">the VerboseType of method calls to log</param>
        /// <returns>The wrapped object</returns>
        public static T WrapForLoggingIfVerbose<T>(this T target, VerboseType type) where T : MarshalByRefObject
        {
            // Through the transparent proxy, each call on the target can be logged, which is why T
            // must derive from MarshalByRefObject.
            return EnableVerboseLogging(type) ? (T)new LoggingProxy(target, type).GetTransparentProxy() : target;
        }

        /// <summary>
        /// Returns true if verbose logging of the given type is turned on
        /// </summary>
        /// <param name="type">The VerboseType to query the log status for</param>
        /// <returns>True if logging for the given verbose type is turned on</returns>
        public static bool EnableVerboseLogging(VerboseType type)
        {
            // VerboseType is used as flags; a call is logged when any of its bits is enabled.
            return (type & _verboseLogging.Value.Value) != 0;
        }

        /// <summary>
        /// Adds a new entry to the log file marking the start
        /// </summary>
        /// <param name="level">The level to log at. Default of Debug</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void LogStart(LogLevel level = LogLevel.Debug)
        {
            LogStartEndImpl(level, "Started");
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void LogStartEndImpl(LogLevel level, string msg)
        {
            if (IsLevelDisabled(level)) return;
            // GetFrame(2) skips this method and the public LogStart or LogEnd, giving the caller's
            // frame; NoInlining keeps that frame count right.
            var stackTrace = new StackTrace(new StackTrace().GetFrame(2));
            var fullStackTrace = new EnhancedStackTrace(stackTrace);
            // The offset of 2 keeps the location on the method being traced rather than on logger
            // frames.
            LogOffset(level, msg + " " + fullStackTrace.GetFrame(0), 2);
        }

        /// <summary>
        /// Adds a new entry to the log file marking the end
        /// </summary>
        /// <param name="level">The level to log at. Default of Debug</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void LogEnd(LogLevel level = LogLevel.Debug)
        {
            LogStartEndImpl(level, "Ended");
        }

        /// <summary>
        /// Adds a new entry to the log file marking the end, including the supplied message
        /// </summary>
        /// <param name="msg">The message to include in the entry</param>
        /// <param name="level">The level to log at. Default of Debug</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void LogEnd(string msg, LogLevel level = LogLevel.Debug)
        {
            LogStartEndImpl(level, "Ended (" + msg + ")");
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Info(StringIfNotFormattableStringAdapter message)
        {
            LogOffset(LogLevel.Info, message.String, 1);
        }

        /// <summary>
        /// Log an info format string. Non-interpolated strings will actually bind to the
        /// StringIfNotFormattableStringAdapter overload defined above.
        /// </summary>
        /// <param name="message">The interpolated log message, formatted with the invariant culture.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Info(FormattableString message)
        {
            LogOffset(LogLevel.Info, FormattableString.Invariant(message), 1);
        }

        /// <summary>
        /// Adds a new debug level message to the log file
        /// </summary>
        /// <param name="message">The message to add to the log file</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Debug(string message)
        {
            LogOffset(LogLevel.Debug, message, 1);
        }

        /// <summary>
        /// Adds a new warning message to the log file
        /// </summary>
        /// <param name="message">The message to add to the log file</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Warn(string message)
        {
            LogOffset(LogLevel.Warning, message, 1);
        }

        /// <summary>
        /// Adds an error message to the log file
        /// </summary>
        /// <param name="message">The message to add to the log file</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Error(string message)
        {
            LogOffset(LogLevel.Error, message, 1);
        }

        /// <summary>
        /// Add a verbose message to the log file if verbose logging of the given type is turned on
        /// </summary>
        /// <param name="messageType">The type of the verbose message</param>
        /// <param name="message">The message to add</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Verbose(VerboseType messageType, Func<string> message)
        {
            if (!EnableVerboseLogging(messageType)) return;

            LogOffset(LogLevel.Verbose, $"{messageType} : {message.Invoke()}", 1);
        }

        /// <summary>
        /// Add a verbose message of the General type to the log file if that type is turned on
        /// </summary>
        /// <param name="message">The message to add</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Verbose(Func<string> message)
        {
            if (!EnableVerboseLogging(VerboseType.General)) return;

            LogOffset(LogLevel.Verbose, $"{VerboseType.General} : {message.Invoke()}", 1);
        }

        /// <summary>
        /// Add a verbose message to the log file if verbose logging of the given type is turned on
        /// </summary>
        /// <param name="messageType">The type of the verbose message</param>
        /// <param name="location">The prefix indicating where the entry is coming from</param>
        /// <param name="message">The message to add</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void VerboseLocation(VerboseType messageType, string location, Func<string> message)
        {
            if (!EnableVerboseLogging(messageType)) return;

            // Uses LogImpl directly, so the line carries no code location, only the supplied
            // location text.
            LogImpl(LogLevel.Verbose, $"{messageType} : {location} :: {message.Invoke()}");
        }

        /// <summary>
        /// Adds a warning entry to the log file if a non S_OK HR is passed
        /// </summary>
        /// <param name="hr">The returned HR</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void LogIfFailed(int hr, string detail)
        {
            LogIfFailed(hr, 1, detail);
        }

        /// <summary>
        /// A zero HR is S_OK and logs nothing; a positive one is a success code that still gets
        /// logged, and a negative one is a failure.
        /// </summary>
        public static void LogIfFailed(int hr, int frameOffset = 0, string detail = "")
        {
            if (hr == 0) return;
            var trace = new EnhancedStackTrace(new StackTrace());

            // Frame 1 is the method that called LogIfFailed; each frameOffset step moves one more
            // frame out, as the other overload does to skip itself.
            var frame = trace.GetFrame(1 + frameOffset);
            if (hr < 0)
            {
                var msg = $"Failure HR from COM method : 0x{hr:X8}";
                if (!string.IsNullOrEmpty(detail))
                {
                    msg += " when " + detail;
                }

                LogImpl(LogLevel.Warning, FormatMessageAndLocation(msg, frame));
            }
            else
            {
                var msg = $"non S_OK HR from COM method : 0x{hr:X8}";
                LogImpl(LogLevel.Warning, FormatMessageAndLocation(msg, frame));
            }
        }

        /// <summary>
        /// Adds a warning entry to the log file if an Exception passed
        /// </summary>
        /// <param name="e">The exception</param>
        /// <param name="action">The action or method that caused the exception</param>
        /// <param name="additionalInfo">Any information that would help at post-mortem analysis</param>
        /// <param name="stackTrace">True to include the exception stack trace.</param>
        public static void Error(Exception e, string action, string additionalInfo = null, bool stackTrace = true)
        {
            // The invariant culture keeps exception text and numbers the same in logs whatever the
            // user's locale.
            using (new TemporaryInvariantCulture())
            {
                LogWithException(e, action, additionalInfo, stackTrace, LogLevel.Error, 1);

                // ReSharper disable once AccessToModifiedClosure
                for (; e.InnerException != null; e = e.InnerException)
                {
                    // ReSharper disable once PossibleNullReferenceException
                    Log(LogLevel.Error, "Inner Exception : " + e.InnerException);
                }

                // Errors force a flush so the text reaches disk even if the process ends soon
                // after.
                Flush();
            }
        }

        private static void LogWithException(Exception e, string action, string additionalInfo, bool stackTrace,
            LogLevel logLevel, int stackOffset)
        {
            // Demystify rewrites async and lambda frames so the stack trace is readable.
            e = e.Demystify();
            string extraInfo;
            if (string.IsNullOrEmpty(additionalInfo))
                extraInfo = "";
            else
                extraInfo = (stackTrace ? "\r\n" : " ") + "ExtraInfo:" + additionalInfo;
            LogFormat(logLevel, stackOffset + 1,
                action + " : Exception of type '" + e.GetType().Name + "' : " + e.Message + " " + extraInfo +
                (stackTrace ? "\r\nStack Trace:" + e.StackTrace : ""));
        }

        public static void Warn(Exception e, string action, string additionalInfo = null, bool stackTrace = true)
        {
            using (new TemporaryInvariantCulture())
            {
                LogWithException(e, action, additionalInfo, stackTrace, LogLevel.Warning, 1);

                // ReSharper disable once AccessToModifiedClosure
                for (; e.InnerException != null; e = e.InnerException)
                {
                    Log(LogLevel.Warning, "Inner Exception : " + e.InnerException);
                }

                Flush();
            }

        }

        /// <summary>
        /// Logs a warning for the exception like Warn above and, when showMsgBox is true, also tells
        /// the user in a message box.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Warn(Exception e, string action, bool showMsgBox)
        {
            using (new TemporaryInvariantCulture())
            {
                LogWithException(e, action, null, true, LogLevel.Warning, 1);
                Flush();
            }

            if (showMsgBox)
            {
                MessageBoxHub.Instance.Show(action + " : " + e.Message, System.Windows.Forms.MessageBoxButtons.OK,
                    System.Windows.Forms.MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// For Tracer: logs msg with the location taken frameOffset frames above the method that
        /// calls this one.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void LogFromCaller(LogLevel level, string msg, int frameOffset)
        {
            LogOffset(level, msg, frameOffset + 1);
        }

        /// <summary>
        /// For Tracer: logs an exception (and its inner exceptions) like Error does, with the
        /// location taken frameOffset frames above the method that calls this one.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void ExceptionFromCaller(LogLevel level, Exception e, string action, int frameOffset)
        {
            using (new TemporaryInvariantCulture())
            {
                LogWithException(e, action, null, true, level, 1 + frameOffset);
                for (var inner = e.InnerException; inner != null; inner = inner.InnerException)
                {
                    LogOffset(level, "Inner Exception : " + inner, 1 + frameOffset);
                }
                Flush();
            }
        }

        /// <summary>
        /// Adds a log entry with the supplied level and message, including the current stack trace
        /// </summary>
        /// <param name="level">The log level</param>
        /// <param name="msg">The message to log</param>
        public static void LogStackTrace(LogLevel level, String msg)
        {
            if (IsLevelDisabled(level)) return;
            using (new TemporaryInvariantCulture())
            {
                // Lines are kept only up to the first Windows Forms frame, cutting off the message
                // loop frames below it.
                var fullStackTrace = new EnhancedStackTrace(new StackTrace(1)).ToString().Split(new[] {'\r', '\n'})
                    .TakeWhile(x => !x.Contains( "System.Windows.Forms"))
                    .Where(x => !string.IsNullOrEmpty(x));
                Log(level, msg + "\n" + string.Join("\r\n", fullStackTrace));
            }
        }

        /// <summary>
        /// Logs a traceString to the log
        /// </summary>
        /// <param name="traceString"></param>
        private static void Log(LogLevel level, string traceString)
        {
            try
            {
                // Offset 2 skips this method and its caller, the public logging method, so the
                // location is that method's caller.
                LogOffset(level, traceString, 2);
            }
            catch (Exception)
            {
                LogImpl(LogLevel.Warning, "Error tracing error message!");
                LogImpl(LogLevel.Warning, "LogLevel was " + level);
                LogImpl(LogLevel.Warning, "Text was " + traceString);
                throw;
            }
        }

        /// <summary>
        /// Logs a message to the log
        /// </summary>
        /// <param name="message"></param>
        private static void LogFormat(LogLevel level, int stackOffset, string message)
        {
            try
            {
                LogOffset(level, message, stackOffset + 1);
            }
            catch (Exception)
            {
                LogImpl(LogLevel.Warning, "Error tracing error message!");
                LogImpl(LogLevel.Warning, "LogLevel was " + level);
                LogImpl(LogLevel.Warning, "Format was " + message);
                throw;
            }
        }

        /// <summary>
        /// Logs <paramref name="msg"/> message to the log.
        /// </summary>
        /// <param name="frameOffset">Specifies by which frame the user of this method is being removed.</param>
        /// <param name="level"></param>
        /// <param name="msg">Message.</param>
        private static void LogOffset(LogLevel level, string msg, int frameOffset = 0)
        {
            if (IsLevelDisabled(level)) return;
            // A base of 1 skips this method; the frameOffset value given by each caller skips the
            // logger's own frames so the location is user code.
            var stackTrace = new StackTrace(new StackTrace().GetFrame(1 + frameOffset));

            var fullStackTrace = new EnhancedStackTrace(stackTrace);

            msg = FormatMessageAndLocation(msg, fullStackTrace.GetFrame(0));
            LogImpl(level, msg);
        }

        private static string FormatMessageAndLocation(string msg, StackFrame sf, string infix = "in ")
        {
            // Pads the message to a tab column, at least 120 characters or the length rounded down
            // to a multiple of 10 plus 20; for a 45 character message, extra is 75, giving 19
            // tabs.
            var extra = Math.Max(120, (msg.Length - (msg.Length % 10)) + 20) - msg.Length;
            return $"{msg}{new string('\t', (extra + 3) / 4)}{infix}{sf}";
        }

        /// <summary>
        /// Implementation to log <paramref name="msg"/> into the log file.
        /// </summary>
        private static void LogImpl(LogLevel level, string msg)
        {
            if (IsLevelDisabled(level))
                return;

            // Each thread's name is logged once, before that thread's first message, using the
            // ThreadStatic flag.
            if (!_loggedName)
            {
                _loggedName = true;
                if (!string.IsNullOrEmpty(Thread.CurrentThread.Name))
                {
                    LogImpl(LogLevel.Info, "=='" + Thread.CurrentThread.Name + "' (New Thread)");
                }
            }

            string tstamp;
            var now = DateTime.Now;
            // The "c" format leaves out fractional seconds when they are zero, so padding with
            // zeros and cutting to 15 characters gives a fixed hh:mm:ss.fffffff width.
            var fmt = now.TimeOfDay.ToString("c", CultureInfo.InvariantCulture) + "00000000"; 
            tstamp = fmt.Substring(0, 15);

            msg = $"{LevelName(level),-7}\t{tstamp}\t#{Thread.CurrentThread.ManagedThreadId,-2}\t{msg}";
                   
            // Write to the log file.
            _writer.WriteToLogFile(msg);

            if (OnLog != null)
            {
                lock (_pendingText)
                {
                    // Messages logged before any OnLog handler was attached are sent out as one
                    // batch before the current message.
                    if (_pendingText.Length > 0)
                    {
                        OnLog(null, new LogEventArgs { Message = _pendingText.ToString().TrimEnd('\n', '\r') });
                        _pendingText.Length = 0;
                    }
                    OnLog(null, new LogEventArgs { Message = msg });
                }
            }
            else
            {
                lock (_pendingText)
                {
                    _pendingText.AppendLine(msg);
                }
            }

            if (level == LogLevel.Error)
            {
                _writer.FlushLog();
            }
        }

        /// <summary>
        /// LogLevel has several names for some values, so the name written is chosen here rather
        /// than by ToString.
        /// </summary>
        private static string LevelName(LogLevel level)
        {
            switch (level)
            {
                case LogLevel.Verbose: return "Verbose";
                case LogLevel.Info: return "Info";
                case LogLevel.Warning: return "Warning";
                case LogLevel.Error: return "Error";
                default: return level.ToString();
            }
        }

        private static bool IsLevelDisabled(LogLevel level)
        {
            // As written, no level is ever disabled, because every case returns false.
            if (level >= LogLevel.Debug)
                return false;
            if (level == LogLevel.Verbose)
                return false;
            return level < LogLevel.Debug;
        }

        public static void Flush()
        {
            _writer.FlushLog(true);
        }

        public static string GetAllLogText()
        {
            return _writer.GetAllText();
        }

        [ThreadStatic]
        private static bool _loggedName;
    }

    public class TemporaryInvariantCulture : TemporaryCulture
    {
        public TemporaryInvariantCulture() : base(CultureInfo.InvariantCulture)
        {

        }
    }
    public class TemporaryCulture : IDisposable
    {
        private readonly CultureInfo _culture;
        private readonly CultureInfo _uiCulture;


        public TemporaryCulture(CultureInfo targetCulture)
        {
            // The thread's current cultures are captured so Dispose can restore them; this only
            // works if Dispose runs on the same thread.
            _culture = Thread.CurrentThread.CurrentCulture;
            _uiCulture = Thread.CurrentThread.CurrentUICulture;
            Thread.CurrentThread.CurrentCulture = targetCulture;
            Thread.CurrentThread.CurrentUICulture = targetCulture;
        }

        public void Dispose()
        {
            Thread.CurrentThread.CurrentCulture = _culture;
            Thread.CurrentThread.CurrentUICulture = _uiCulture;
        }
    }
}
