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
			IDisposable unRegister;
			
			// Only error entries are forwarded to HockeyApp.
			if (log.LogLevel != LogLevel.Error)
				return;
			
			// The lookup repeats on each error until a HockeyAppAndroid object exists.
			if (hockeyAppLogCallbackHandler == null)
			{
				var ha2 = UnityEngine.Object.FindObjectOfType<HockeyAppAndroid>();

				if (ha2 != null)
				{
					hockeyAppLogCallbackHandler = ha2.OnHandleLogCallback;
					// When the HockeyAppAndroid object is destroyed, the cached handler is
					// cleared, so the next error searches again.
					unRegister = Disposable.Create(() => hockeyAppLogCallbackHandler = null)
						.AddTo(ha2.gameObject);
				}
			}

			if (hockeyAppLogCallbackHandler == null)
			{
				return;
			}
			
			string loggerName = log.LoggerName;
			
			if (tplus)
				loggerName = string.Format("[{0:F2}] {1}", (DateTime.UtcNow - startTime).TotalSeconds, loggerName);
			
			LogType lt = LogType.Log;
			switch (log.LogLevel)
			{
			case LogLevel.Error:
				lt = LogType.Error;
				break;
			case LogLevel.Warning:
				lt = LogType.Warning;
				break;
			case LogLevel.Info:
				lt = LogType.Log;
				break;
			}

			// The logger name and message are joined with no separator.
			hockeyAppLogCallbackHandler(loggerName + log.Message, StackTraceUtility.ExtractStackTrace(), lt);
		}
	}
}
