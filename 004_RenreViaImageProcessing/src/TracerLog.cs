using System;
using RenreVia.Base.Utilities;

namespace RenreVia.ImageProcessing
{
    /// <summary>
    /// The logger LoggingBase writes to: one method per level, each sending the message, tagged
    /// with the log's name, to the program's Tracer.
    /// </summary>
    internal class TracerLog
    {
        private readonly string _name;

        public TracerLog(string name)
        {
            _name = name;
        }

        private void Write(LogLevel level, string message) => Tracer.Trace(level, $"[{_name}] {message}");

        private void Write(LogLevel level, string message, Exception e) => Tracer.Trace(level, $"[{_name}] {message}: {e}");

        public void Verbose(string message) => Write(LogLevel.Verbose, message);
        public void Verbose(string message, Exception e) => Write(LogLevel.Verbose, message, e);
        public void Trace(string message) => Write(LogLevel.Trace, message);
        public void Trace(string message, Exception e) => Write(LogLevel.Trace, message, e);
        public void Debug(string message) => Write(LogLevel.Debug, message);
        public void Debug(string message, Exception e) => Write(LogLevel.Debug, message, e);
        public void Info(string message) => Write(LogLevel.Info, message);
        public void Info(string message, Exception e) => Write(LogLevel.Info, message, e);
        public void Notice(string message) => Write(LogLevel.Notice, message);
        public void Notice(string message, Exception e) => Write(LogLevel.Notice, message, e);
        public void Warn(string message) => Write(LogLevel.Warning, message);
        public void Warn(string message, Exception e) => Write(LogLevel.Warning, message, e);
        public void Error(string message) => Write(LogLevel.Error, message);
        public void Error(string message, Exception e) => Write(LogLevel.Error, message, e);
    }
}
