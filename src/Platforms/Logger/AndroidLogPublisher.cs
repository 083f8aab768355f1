/*
 * Sends log entries to a Java logging class through Unity's Android bridge. When tplus is on, the
 * logger name is prefixed with the seconds elapsed since SetTplus was called.
 */
using System;
using System.Text;
using UnityEngine;

namespace Platforms.Logger
{
	public class AndroidLogPublisher : ILogPublisher
	{
		AndroidJavaClass ajc;
		
		bool		tplus;
		DateTime	startTime;

		public AndroidLogPublisher()
		{
		}

		public void SetTplus(bool enabled)
		{
			tplus = enabled;
			startTime = DateTime.UtcNow;
		}

		public void Publish(LogEntry log)
		{
			string		loggerName;
			string		msg;
			
				loggerName = log.LoggerName;
			
			// For example, 3.456 seconds after SetTplus, "Net" becomes "[3.46] Net".
			if (tplus)
				loggerName = string.Format("[{0:F2}] {1}", (DateTime.UtcNow - startTime).TotalSeconds, loggerName);
			
			msg = log.Message;
			
			// Only errors get Unity's current stack trace added to the message.
			if (log.LogLevel == LogLevel.Error)
			{
				var stackTrace = StackTraceUtility.ExtractStackTrace();
				
				if (stackTrace != null)
				{
					string[]			traceLines;
					StringBuilder		stBuilder;
					
					traceLines = stackTrace.Split('\n');
					
					stBuilder = new StringBuilder(msg);
					
					for(int i = 2; i < traceLines.Length - 1; i++)
						stBuilder.AppendFormat("\n -- {0}", traceLines[i]);
					
					msg = stBuilder.ToString();
				}
			}
			
			// The Java class is created on the first publish and reused afterwards.
			ajc = ajc ?? new AndroidJavaClass("ca.obdevia.tools.Logger");
			ajc.CallStatic("Log", (int) log.LogLevel, msg, loggerName);
		}
	}
}
