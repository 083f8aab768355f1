/*
 * Writes log entries to the Unity console as "[name]: message", choosing LogError, LogWarning or
 * Log by level. With tplus on, the seconds since SetTplus come first, for example "[1.50] [Net]:
 * done".
 */
using System;
using UnityEngine;

namespace Platforms.Logger
{
	public class UnityLogPublisher : ILogPublisher
	{
		bool		tplus;
		DateTime	startTime;

		public UnityLogPublisher()
		{
		}

		public void SetTplus(bool enabled)
		{
			tplus = enabled;
			startTime = DateTime.UtcNow;
		}

		public void Publish(LogEntry log)
		{
			string		msg;
			
			if (tplus)
				msg = string.Format("[{0:F2}] [{1}]: {2}", (DateTime.UtcNow - startTime).TotalSeconds, log.LoggerName, log.Message);
			else
				msg = string.Format("[{0}]: {1}", log.LoggerName, log.Message);

			switch (log.LogLevel)
			{
			case LogLevel.Error:	UnityEngine.Debug.LogError(msg); break;
			case LogLevel.Warning:	UnityEngine.Debug.LogWarning(msg); break;
			// Info and any other level go to plain Debug.Log.
			default:				UnityEngine.Debug.Log(msg); break;
			}
		}
	}
}
