// OneSignal stand-in: keeps and prints the log levels, app id and handler it is given; no notification is ever opened.
using UnityEngine;

public class OSNotificationOpenedResult { }

public static class OneSignal
{
	public enum LOG_LEVEL { NONE, INFO }

	public delegate void NotificationOpened(OSNotificationOpenedResult result);

	public static LOG_LEVEL LogLevel { get; private set; }
	public static LOG_LEVEL VisualLevel { get; private set; }
	public static string AppId { get; private set; }
	public static bool Initialized { get; private set; }
	public static NotificationOpened OpenedHandler { get; private set; }

	public static void SetLogLevel(LOG_LEVEL logLevel, LOG_LEVEL visualLevel)
	{
		LogLevel = logLevel;
		VisualLevel = visualLevel;
	}

	public static UnityBuilder StartInit(string appId, NotificationOpened handler)
	{
		AppId = appId;
		OpenedHandler = handler;
		return new UnityBuilder();
	}

	public class UnityBuilder
	{
		public UnityBuilder HandleNotificationOpened(NotificationOpened handler)
		{
			OpenedHandler = handler;
			return this;
		}

		public void EndInit()
		{
			Initialized = true;
			Debug.Log("OneSignal: initialized for app " + AppId);
		}
	}
}
