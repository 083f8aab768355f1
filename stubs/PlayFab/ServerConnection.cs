// PlayFab SDK stand-in: the "network": requests are answered on the next engine frame (EngineLoop.Later), on the main thread.
using System;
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
			EngineLoop.Later(request);
		}
	}
}
