/*
 * Lets a player sign in to PlayFab with the Android device's unique identifier, and link or unlink
 * that identifier on an existing PlayFab account. InitPlatform stores the PlayFab wrapper and
 * logger and returns this same object. It must run before Login, LinkAccount or UnlinkAccount,
 * because all three use those fields. Each of them reads the identifier from Unity's SystemInfo,
 * and the link and unlink calls wrap the caller's callback so that a trace is logged first.
 */
using System;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;

using Platforms.Logger;
using Logger = Platforms.Logger.Logger;

namespace Platforms
{
	public class AndroidDeviceIdPlatformAccount : IPlatformAccountExtension, IPlatform
	{
		public GooglePlayWrapper	GooglePlay;

		PlayFabWrapper		playFab;
		Logger.Logger		logger;

		public AndroidDeviceIdPlatformAccount()
		{
		}

		public void DisposePlatform()
		{
		}

		public PlatformType PlatformType
		{
			get { return PlatformType.Android; }
		}

		public string DisplayName
		{
			get { return "Device Id"; }
		}

		/// <summary>
		/// Returns 9 on an Android build running outside the Unity editor, and -1 otherwise.
		/// </summary>
		public int EnabledForPlatform(PlatformType platformType)
		{
			return (platformType == PlatformType.Android) && !Application.isEditor ? 9 : -1;
		}

		public IPlatformAccountExtension InitPlatform(PlatformAccount account, Logger.Logger logger, PlayFabWrapper playFab)
		{
			this.playFab = playFab;
			this.logger = logger;

			return this;
		}

		public void Login(Action<LoginResult> onResult, Action<PlayFabError> onError)
		{
			playFab.LoginWithAndroidDeviceId(SystemInfo.deviceUniqueIdentifier, onResult, onError);
		}

		/// <summary>
		/// The force flag is passed to PlayFab unchanged.
		/// </summary>
		public void LinkAccount(bool force, Action onSuccess, Action<PlayFabError> onError)
		{
			Action<LinkAndroidDeviceIDResult> linkSuccess = delegate(LinkAndroidDeviceIDResult result)
			{
				logger.Trace("Android device id successfully linked to PlayFab account.");

				if (onSuccess != null)
					onSuccess();
			};

			logger.Trace("Linking Android device id to PlayFab account...");
			playFab.LinkAndroidDeviceId(SystemInfo.deviceUniqueIdentifier, force, linkSuccess, onError);
		}

		public void UnlinkAccount(Action onSuccess, Action<PlayFabError> onError)
		{
			// A null callback becomes a no-op, so the success delegate always has something to
			// call.
			if (onSuccess == null)
				onSuccess = () => {};

			Action<UnlinkAndroidDeviceIDResult> unlinkSuccess = delegate(UnlinkAndroidDeviceIDResult result)
			{
				logger.Trace("Android device id successfully unlinked from PlayFab account.");

				if (onSuccess != null)
					onSuccess();
			};

			logger.Trace("Unlinking Android device id from PlayFab account...");
			playFab.UnlinkAndroidDeviceId(unlinkSuccess, onError);
		}
	}
}
