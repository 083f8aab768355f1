namespace Platforms.Logger
{
	/// <summary>
	/// Writes log entries to one destination (Unity console, Android log, HockeyApp).
	/// </summary>
	public interface ILogPublisher
	{
		/// <summary>
		/// Prefixes each entry with the seconds since this call when enabled.
		/// </summary>
		void SetTplus(bool enabled);

		void Publish(LogEntry log);
	}
}
