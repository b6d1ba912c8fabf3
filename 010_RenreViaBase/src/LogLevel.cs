namespace RenreVia.Base.Utilities
{
	/// <summary>
	/// Ordered by severity, so a numeric comparison can filter out messages below a threshold.
	/// Quiet is above every message level, so a Quiet threshold lets nothing through. The names
	/// after Quiet are other spellings callers use for the same levels.
	/// </summary>
	public enum LogLevel
	{
		Verbose = 0,
		Trace = 1,
		Debug = 2,
		UIActivity = 3,
		Info = 4,
		Notice = 5,
		Warning = 6,
		Error = 7,
		Critical = 8,
		Quiet = 9,

		Everything = Verbose,
		Spam = Verbose,
		Detailed = Verbose,
		VERBOSE = Verbose,
		INFO = Info,
		Warn = Warning,
		WARN = Warning,
		WARNING = Warning,
		ERROR = Error
	}
}
