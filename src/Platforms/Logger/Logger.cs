using System;
using System.Collections.Generic;
using UnityEngine;

namespace Platforms.Logger
{
	/// <summary>
	/// Named logger. Entries at or above the current level go to the publishers of the platform;
	/// every entry is raised on PublishEvent.
	/// </summary>
	public class Logger
	{
		/// <summary>
		/// Publisher type names by platform. They are looked up by name, so a build that lacks one
		/// platform's publisher still logs with the others.
		/// </summary>
		static readonly string[]	AndroidPublishers	= { "Platforms.Logger.AndroidLogPublisher", "Platforms.Logger.HockeyAppLogPublisher" };
		static readonly string[]	DefaultPublishers	= { "Platforms.Logger.UnityLogPublisher" };

		static readonly Dictionary<string, Logger>	loggers = new Dictionary<string, Logger>();
		static List<ILogPublisher>					publishers;

		/// <summary>
		/// Raised for every entry, whatever the level (the loading screen records them).
		/// </summary>
		public static event Action<LogEntry> PublishEvent;

		/// <summary>
		/// The level below which entries are not published: Debug in a debug build, Info otherwise.
		/// </summary>
		public static LogLevel Level = UnityEngine.Debug.isDebugBuild ? LogLevel.Debug : LogLevel.Info;

		readonly string name;

		Logger(string name)
		{
			this.name = name;
		}

		public string Name
		{
			get { return name; }
		}

		public LogLevel CurrentLevel
		{
			get { return Level; }
		}

		public static Logger GetLogger(object owner)
		{
			return GetLogger(owner == null ? "null" : owner.GetType().Name);
		}

		public static Logger GetLogger(string name)
		{
			Logger logger;

			lock (loggers)
			{
				if (!loggers.TryGetValue(name, out logger))
					loggers[name] = logger = new Logger(name);
			}

			return logger;
		}

		public void Trace(string format, params object[] args)		{ Log(LogLevel.Trace, null, format, args); }
		public void Debug(string format, params object[] args)		{ Log(LogLevel.Debug, null, format, args); }
		public void Info(string format, params object[] args)		{ Log(LogLevel.Info, null, format, args); }
		public void Warning(string format, params object[] args)	{ Log(LogLevel.Warning, null, format, args); }
		public void Error(string format, params object[] args)		{ Log(LogLevel.Error, null, format, args); }

		/// <summary>
		/// Logs the exception at Error level, with its stack trace.
		/// </summary>
		public void Exception(Exception e)
		{
			Log(LogLevel.Error, e, "{0}", new object[] { e });
		}

		void Log(LogLevel level, Exception exception, string format, object[] args)
		{
			string message = args == null || args.Length == 0 ? format : string.Format(format, args);
			var entry = new LogEntry(name, level, DateTime.UtcNow, message, exception);

			if (level >= Level)
			{
				foreach (var publisher in Publishers())
					publisher.Publish(entry);
			}

			var handler = PublishEvent;
			if (handler != null)
				handler(entry);
		}

		/// <summary>
		/// Creates the publishers of the running platform on first use, with the time prefix on.
		/// </summary>
		static List<ILogPublisher> Publishers()
		{
			if (publishers != null)
				return publishers;

			publishers = new List<ILogPublisher>();
			var names = Application.platform == RuntimePlatform.Android && !Application.isEditor ? AndroidPublishers : DefaultPublishers;

			foreach (var typeName in names)
			{
				var type = typeof(Logger).Assembly.GetType(typeName);
				if (type != null)
					publishers.Add((ILogPublisher) Activator.CreateInstance(type));
			}

			// A platform none of whose publishers are built logs to the Unity console.
			if (publishers.Count == 0)
				publishers.Add(new UnityLogPublisher());

			foreach (var publisher in publishers)
				publisher.SetTplus(true);

			return publishers;
		}
	}
}
