using System;
using System.Collections.Generic;
using System.Linq;
using PlayFab;
using PlayFab.ClientModels;
using UniRx;
using UnityEngine;

namespace Platforms
{
	/// <summary>
	/// The player's PlayFab account: logs in through the active extension and tells who logged in.
	/// </summary>
	public class PlatformAccount
	{
		/// <summary>
		/// Thrown by GetExtension when no extension of the type is registered for this platform.
		/// </summary>
		public class UnknownPlatformAccountException : Exception
		{
			public UnknownPlatformAccountException(string message) : base(message)
			{
			}
		}

		/// <summary>
		/// The "DataConfig" cloud script result: which balance data and localization to download.
		/// </summary>
		public class TitleDataConfigModel
		{
			public string MinVersion;
			public string GameBalanceKey;
			public string DataVersion;
			public string LocalizationVersion;
		}

		/// <summary>
		/// Keeps the active extension's type across launches.
		/// </summary>
		private const string ACTIVE_EXTENSION_KEY = "_PA_ACTIVE_EXTENSION";

		private readonly List<IPlatformAccountExtension> extensions;
		private readonly Logger.Logger logger;

		private readonly ReplaySubject<LoginResult> onLogin = new ReplaySubject<LoginResult>(1);
		private readonly Subject<Unit> onLogout = new Subject<Unit>();
		private readonly ReplaySubject<IPlatformAccountExtension> onActiveExtensionChanged = new ReplaySubject<IPlatformAccountExtension>(1);

		private Action<LoginResult> loginResultWrapper;
		private Action<PlayFabError> loginErrorWrapper;

		/// <summary>
		/// Initialises the extensions; the one kept from the last launch is active, or else the one
		/// of highest priority.
		/// </summary>
		public PlatformAccount(PlayFabWrapper playFab, IEnumerable<IPlatformAccountExtension> enabledExtensions)
		{
			logger = Logger.Logger.GetLogger(this);
			PlayFab = playFab;
			extensions = enabledExtensions.Select(e => e.InitPlatform(this, logger, playFab)).ToList();

			if (extensions.Count == 0)
				throw new PlatformHelperException("No account extension enabled");

			var kept = PlayerPrefs.GetString(ACTIVE_EXTENSION_KEY, string.Empty);
			Active = extensions.FirstOrDefault(e => e.GetType().FullName == kept) ?? extensions[0];
			onActiveExtensionChanged.OnNext(Active);
		}

		public PlayFabWrapper PlayFab { get; private set; }

		public IPlatformAccountExtension Active { get; private set; }

		public PlatformType PlatformType
		{
			get { return Active.PlatformType; }
		}

		public LoginResult LastLoginResult { get; private set; }

		public bool IsLoggedIn { get; private set; }

		/// <summary>
		/// Each successful login; a late subscriber gets the last one.
		/// </summary>
		public UniRx.IObservable<LoginResult> OnLogin
		{
			get { return onLogin; }
		}

		/// <summary>
		/// Fires when a login fails and the session is gone.
		/// </summary>
		public UniRx.IObservable<Unit> OnLogout
		{
			get { return onLogout; }
		}

		/// <summary>
		/// Each change of the active extension; a subscriber gets the current one first.
		/// </summary>
		public UniRx.IObservable<IPlatformAccountExtension> OnActiveExtensionChanged
		{
			get { return onActiveExtensionChanged; }
		}

		/// <summary>
		/// Logs in through the active extension. An extension that calls Login again with the
		/// callbacks it was given (a fallback to another extension) starts that extension's login.
		/// </summary>
		public void Login(Action<LoginResult> onResult, Action<PlayFabError> onError)
		{
			if (onResult != null && onResult == loginResultWrapper)
			{
				logger.Debug("Logging in again with [{0}]...", Active.DisplayName);
				Active.Login(onResult, onError);
				return;
			}

			logger.Debug("Logging in with [{0}]...", Active.DisplayName);

			loginResultWrapper = result =>
			{
				logger.Debug("Logged in as [{0}] with [{1}].", result.PlayFabId, Active.DisplayName);
				LastLoginResult = result;
				IsLoggedIn = true;

				if (onResult != null)
					onResult(result);

				onLogin.OnNext(result);
			};
			loginErrorWrapper = error =>
			{
				logger.Warning("Login with [{0}] failed: [{1}]", Active.DisplayName, error.GenerateErrorReport());
				IsLoggedIn = false;

				if (onError != null)
					onError(error);

				onLogout.OnNext(Unit.Default);
			};

			Active.Login(loginResultWrapper, loginErrorWrapper);
		}

		/// <summary>
		/// Throws UnknownPlatformAccountException when no extension of the type is enabled here.
		/// </summary>
		public T GetExtension<T>() where T : IPlatformAccountExtension
		{
			foreach (var extension in extensions)
			{
				if (extension is T)
					return (T) extension;
			}

			throw new UnknownPlatformAccountException(string.Format("No account extension [{0}] registered", typeof(T).FullName));
		}

		public void SetActiveExtension<T>() where T : IPlatformAccountExtension
		{
			SetActiveExtension(GetExtension<T>());
		}

		/// <summary>
		/// Makes the extension the one used by the next Login, now and after a restart.
		/// </summary>
		public void SetActiveExtension(IPlatformAccountExtension extension)
		{
			if (!extensions.Contains(extension))
				throw new UnknownPlatformAccountException(string.Format("Account extension [{0}] not registered", extension));

			logger.Debug("Active account extension [{0}]", extension.DisplayName);
			Active = extension;
			PlayerPrefs.SetString(ACTIVE_EXTENSION_KEY, extension.GetType().FullName);
			PlayerPrefs.Save();
			onActiveExtensionChanged.OnNext(extension);
		}
	}
}
