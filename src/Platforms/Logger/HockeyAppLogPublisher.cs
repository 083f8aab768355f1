/*
 * Forwards only error entries, passing them to the log callback of the HockeyAppAndroid component
 * found in the scene on first use. The handler is cached. A UniRx disposable tied to that
 * component's GameObject clears the cache when the object is destroyed, so the next error searches
 * the scene again. If no component is found, the entry is dropped, and the search repeats on every
 * later error.
 */
using System;

using UnityEngine;
using UniRx;

namespace Platforms.Logger
{
	public class HockeyAppLogPublisher : ILogPublisher
	{
		bool		tplus;
		DateTime	startTime;

		Action<string, string, LogType>		hockeyAppLogCallbackHandler;
		
		public HockeyAppLogPublisher()
		{
		}

		public void SetTplus(bool enabled)
		{
			tplus = enabled;
			startTime = DateTime.UtcNow;
		}

		public void Publish(LogEntry log)
		{
			if (log.LogLevel != LogLevel.Error)
				return;
			
			if (hockeyAppLogCallbackHandler == null)
			{
				var hockeyApp = UnityEngine.Object.FindObjectOfType<HockeyAppAndroid>();

				if (hockeyApp != null)
				{
					hockeyAppLogCallbackHandler = hockeyApp.OnHandleLogCallback;
					Disposable.Create(() => hockeyAppLogCallbackHandler = null)
						.AddTo(hockeyApp.gameObject);
				}
			}

			if (hockeyAppLogCallbackHandler == null)
			{
				return;
			}
			
			string loggerName = log.LoggerName;
			
			// The tplus prefix counts seconds since SetTplus, as in the other publishers.
			if (tplus)
				loggerName = string.Format("[{0:F2}] {1}", (DateTime.UtcNow - startTime).TotalSeconds, loggerName);
			
			LogType logType = LogType.Log;
			switch (log.LogLevel)
			{
			case LogLevel.Error:
				logType = LogType.Error;
				break;
			case LogLevel.Warning:
				logType = LogType.Warning;
				break;
			case LogLevel.Info:
				logType = LogType.Log;
				break;
			}

			// The logger name is joined directly to the message, with no separator.
			hockeyAppLogCallbackHandler(loggerName + log.Message, StackTraceUtility.ExtractStackTrace(), logType);
		}
	}
}
