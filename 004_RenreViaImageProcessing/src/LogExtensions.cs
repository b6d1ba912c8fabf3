using System;
using log4net;
using log4net.Core;

namespace RenreVia.ImageProcessing
{
	/// <summary>
	/// The log4net levels LoggingBase writes to that ILog has no method for (Verbose, Trace, Notice).
	/// </summary>
	internal static class LogExtensions
	{
		public static void Verbose(this ILog log, string message, Exception e = null) => Write(log, Level.Verbose, message, e);

		public static void Trace(this ILog log, string message, Exception e = null) => Write(log, Level.Trace, message, e);

		public static void Notice(this ILog log, string message, Exception e = null) => Write(log, Level.Notice, message, e);

		private static void Write(ILog log, Level level, string message, Exception e) =>
			log.Logger.Log(typeof(LogExtensions), level, message, e);
	}
}
