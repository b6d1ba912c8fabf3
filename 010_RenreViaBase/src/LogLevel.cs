namespace RenreVia.Base
{
	/// <summary>
	/// Ordered by severity, so a numeric comparison can filter out messages below a threshold.
	/// </summary>
	public enum LogLevel
	{
		Verbose = 0,
		Debug = 1,
		Info = 2,
		Warning = 3,
		Error = 4
	}
}
