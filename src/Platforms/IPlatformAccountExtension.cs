using System;
using PlayFab;
using PlayFab.ClientModels;

namespace Platforms
{
	/// <summary>
	/// One way of signing in to the PlayFab account (Google Play, device id). PlatformAccount logs
	/// in through its active extension.
	/// </summary>
	public interface IPlatformAccountExtension : IPlatform
	{
		PlatformType PlatformType { get; }

		string DisplayName { get; }

		/// <summary>
		/// Called once, before any other member but EnabledForPlatform; returns the extension.
		/// </summary>
		IPlatformAccountExtension InitPlatform(PlatformAccount account, Logger.Logger logger, PlayFabWrapper playFab);

		void DisposePlatform();

		void Login(Action<LoginResult> onResult, Action<PlayFabError> onError);

		void LinkAccount(bool force, Action onSuccess, Action<PlayFabError> onError);

		void UnlinkAccount(Action onSuccess, Action<PlayFabError> onError);
	}
}
