// Simple Android Notifications stand-in (Assets.SimpleAndroidNotifications): keeps and prints the notifications scheduled.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.SimpleAndroidNotifications
{
	public enum NotificationIcon { Bell }

	public class NotificationParams
	{
		public int Id;
		public TimeSpan Delay;
		public string Title;
		public string Message;
		public string Ticker;
		public bool Sound;
		public bool Vibrate;
		public bool Light;
		public NotificationIcon SmallIcon;
		public Color SmallIconColor;
		public string LargeIcon;
	}

	public static class NotificationManager
	{
		/// <summary>The notifications scheduled since the last CancelAll.</summary>
		public static readonly List<NotificationParams> Scheduled = new List<NotificationParams>();

		/// <summary>
		/// Only adds the request to Scheduled and logs it; unlike the plugin, no Android
		/// notification is scheduled.
		/// </summary>
		public static void SendCustom(NotificationParams parameters)
		{
			Scheduled.Add(parameters);
			Debug.Log(string.Format("Notification [{0}] in {1}: {2} - {3}", parameters.Id, parameters.Delay, parameters.Title, parameters.Message));
		}

		public static void CancelAll()
		{
			Scheduled.Clear();
		}
	}
}
