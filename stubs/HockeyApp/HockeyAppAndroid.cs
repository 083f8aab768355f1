// HockeyApp stand-in: the SDK's Android crash-report component; it prints the log entries it is handed.
using System;
using UnityEngine;

public class HockeyAppAndroid : MonoBehaviour
{
	public void OnHandleLogCallback(string logString, string stackTrace, LogType type)
	{
		Console.WriteLine("HockeyApp report [" + type + "]: " + logString);
	}
}
