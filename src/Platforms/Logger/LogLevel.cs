namespace Platforms.Logger
{
	/// <summary>
	/// Severity of a log entry, lowest first. The numbering is sent to the Java logger as is.
	/// </summary>
	public enum LogLevel
	{
		Trace	= 0,
		Debug	= 1,
		Info	= 2,
		Warning	= 3,
		Error	= 4,
	}
}
