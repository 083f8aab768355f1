/*
 * An immutable log record holding the logger name, level, timestamp, message and an optional
 * exception, all set once by the constructor.
 */
using System;

namespace Platforms.Logger
{
	public struct LogEntry
	{
		/// <summary>
		/// Chaining to this() initialises the struct, so the auto-property setters can be called
		/// here.
		/// </summary>
		public LogEntry(string loggerName, LogLevel logLevel, DateTime timestamp, string message, Exception exception = null) : this()
		{
			LoggerName	= loggerName;
			LogLevel	= logLevel;
			Timestamp	= timestamp;
			Message		= message;
			Exception	= exception;
		}

		public string		LoggerName	{ get; private set; }
		public LogLevel		LogLevel	{ get; private set; }
		public string		Message		{ get; private set; }
		public DateTime		Timestamp	{ get; private set; }
		public Exception	Exception	{ get; private set; }
	}
}
