// PlayFab SDK stand-in: the "network": requests are answered in the Update of a later engine frame, on the main thread.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PlayFab.Internal
{
	/// <summary>
	/// Lives on a DontDestroyOnLoad object; an engine reset destroys it, which ends the session
	/// and drops the requests still in flight.
	/// </summary>
	public class ServerConnection : MonoBehaviour
	{
		static ServerConnection instance;

		readonly List<KeyValuePair<int, Action>> pending = new List<KeyValuePair<int, Action>>();

		/// <summary>The session of the logged-in player on this connection, or null.</summary>
		internal string SessionPlayFabId;

		internal static ServerConnection Instance
		{
			get
			{
				if (instance == null)
				{
					var go = new GameObject("PlayFabServerConnection");
					DontDestroyOnLoad(go);
					instance = go.AddComponent<ServerConnection>();
				}
				return instance;
			}
		}

		/// <summary>True while a connection exists and holds a session.</summary>
		internal static string CurrentSession
		{
			get { return instance == null ? null : instance.SessionPlayFabId; }
		}

		/// <summary>Runs the request and its callback on the next frame.</summary>
		internal static void Send(Action request)
		{
			Instance.pending.Add(new KeyValuePair<int, Action>(Time.frameCount, request));
		}

		void Update()
		{
			var due = pending.FindAll(p => p.Key < Time.frameCount);
			pending.RemoveAll(p => p.Key < Time.frameCount);
			foreach (var p in due)
				p.Value();
		}
	}
}
