/*
 * Gives derived classes two Log methods that route a message, optionally with an exception, to the
 * log4net logger named in the constructor. The logger call is chosen from a LogLevel value.
 */
using log4net;
using RenreVia.Base;
using RenreVia.Base.Utilities;

namespace RenreVia.ImageProcessing
{
	/// <summary>
	/// Provides generic logging methods
	/// Logfile name is set in the constructor
	/// </summary>
	public class LoggingBase
	{
		private readonly string _logName;

		protected LoggingBase(string logName) => _logName = logName;

		/// <summary>
		/// Looks the logger up by name on every access instead of caching it, so each Log call pays
		/// for a LogManager lookup.
		/// </summary>
		private ILog Logger
		{
			get
			{
				return LogManager.GetLogger(_logName);
			}
		}

		protected void Log(LogLevel level, string message)
		{
			// Quiet, and any LogLevel value not listed below, falls out of the switch without
			// writing anything.
			switch(level)
			{
				case LogLevel.Quiet:
					break;
				case LogLevel.Verbose:
					Logger.Verbose(message);
					break;
				case LogLevel.Trace:
					Logger.Trace(message);
					break;
				case LogLevel.Debug:
					Logger.Debug(message);
					break;
				case LogLevel.Info:
					Logger.Info(message);
					break;
				case LogLevel.Notice:
					Logger.Notice(message);
					break;
				case LogLevel.Warn:
					Logger.Warn(message);
					break;
				case LogLevel.Error:
					Logger.Error(message);
					break;
			}
		}

		/// <summary>
		/// Uses the same level mapping as the message-only overload and passes the exception along
		/// with the message. Keep both switches in step when a level is added.
		/// </summary>
		protected void Log(LogLevel level, string message, System.Exception e)
		{
			switch (level)
			{
				case LogLevel.Quiet:
					break;
				case LogLevel.Verbose:
					Logger.Verbose(message, e);
					break;
				case LogLevel.Trace:
					Logger.Trace(message, e);
					break;
				case LogLevel.Debug:
					Logger.Debug(message, e);
					break;
				case LogLevel.Info:
					Logger.Info(message, e);
					break;
				case LogLevel.Notice:
					Logger.Notice(message, e);
					break;
				case LogLevel.Warn:
					Logger.Warn(message, e);
					break;
				case LogLevel.Error:
					Logger.Error(message, e);
					break;
			}
}
	}
}
