/*
 * Signs the player in to PlayFab through Google Play Games, and falls back to the Android
 * device-id extension of the same PlatformAccount when Google Play or PlayFab sign-in fails.
 * InitPlatform must run first, because it stores the account, logger and PlayFab wrapper and
 * creates the GooglePlay wrapper that every other method uses. Login authenticates with Google
 * Play, fetches a server auth code, logs in to PlayFab with that code and then links the device id
 * to the resulting account. A PlayerPrefs flag decides whether a fallback also switches the active
 * extension.
 */
using System;

using UnityEngine;

using PlayFab;
using PlayFab.ClientModels;

using GooglePlayGames.BasicApi;

namespace Platforms {

    public class GooglePlayPlatformAccount : IPlatformAccountExtension {

        /// <summary>
        /// PlayerPrefs key read with a default of 1, so a device that never stored it counts as a
        /// first time; both login paths set it to 0.
        /// </summary>
        private const string PLAYER_PREF_KEY = "_GPPA_FIRST_TIME";
        private PlatformAccount account;
        private PlayFabWrapper playFab;
        private Logger.Logger logger;
        
        public GooglePlayWrapper GooglePlay;

        public GooglePlayPlatformAccount() {}

        #region IPlatform

        public void DisposePlatform() {}

        public PlatformType PlatformType {
            get { return PlatformType.Android; }
        }

        public string DisplayName
        {
            get
            {
                return "Google Play";
            }
        }

        /// <summary>
        /// Returns -1 off Android or inside the Unity editor, and 10 otherwise; for example, an
        /// Android device build gets 10, while the editor targeting Android gets -1.
        /// </summary>
        public int EnabledForPlatform(PlatformType platformType) {
            return platformType != PlatformType.Android || Application.isEditor
                   ? -1
                   : 10;
        }

        #endregion IPlatform

        #region IPlatformAccountExtension init/login/link

        public IPlatformAccountExtension InitPlatform(PlatformAccount account, Logger.Logger logger, PlayFabWrapper playFab) {
            this.account = account;
            this.logger = logger;
            this.playFab = playFab;

            // Each call creates and initialises a fresh wrapper, which configures and activates
            // the Play Games platform.
            GooglePlay = new GooglePlayWrapper();
            GooglePlay.Init();
            
            return this;
        }

        public void Login(Action<LoginResult> onResult, Action<PlayFabError> onError) {
            GooglePlay.Authenticate(
                () => OnGooglePlayAuthenticationSuccess(onResult, onError),
                errorMessage => OnGooglePlayAuthenticationFail(errorMessage, onResult, onError));
        }

        private void OnGooglePlayAuthenticationSuccess(Action<LoginResult> onResult, Action<PlayFabError> onError) {
            logger.Debug("Google Play login successful, getting server auth code...");
            // Get server auth code in order to login with playfab
            Action<LoginResult> successWrapper = result => {
                logger.Debug("Google Play PlayFab authentication successful.");
                // Successfully logged in with PlayFab using Google Play, attempt linking loginResult.PlayFabId (new user) with current platform
                account.GetExtension<AndroidDeviceIdPlatformAccount>().LinkAccount(true, () => onResult(result), null);
            };
            
            // A PlayFab login failure takes the same device-id fallback as a Google Play failure.
            Action<PlayFabError> errorWrapper = error => {
                OnGooglePlayAuthenticationFail(error.ErrorMessage, onResult, onError);
            };
            
            // A failure to get the auth code goes straight to onError without any fallback.
            GetServerAuthCode(authCode => {
                logger.Trace("Received server auth code, authenticating with PlayFab...");
                playFab.LoginWithGoogleAccount(authCode, successWrapper, errorWrapper);
            }, onError);

            // Reset the fall back to android device id setting.
            PlayerPrefs.SetInt(PLAYER_PREF_KEY, 0);
        }

        private void OnGooglePlayAuthenticationFail(string errorMessage, Action<LoginResult> onResult, Action<PlayFabError> onError) {
            logger.Info("Login failed [{0}], falling back to [{1}]", errorMessage, typeof(AndroidDeviceIdPlatformAccount).FullName);
            // A failure while the flag is still 1 makes the device-id extension active and logs in
            // through the account; later failures call that extension's Login directly and leave
            // the active extension unchanged.
            if (PlayerPrefs.GetInt(PLAYER_PREF_KEY, 1) == 1) {
                account.SetActiveExtension<AndroidDeviceIdPlatformAccount>();
                account.Login(onResult, onError);
            }
            else {
                account.GetExtension<AndroidDeviceIdPlatformAccount>().Login(onResult, onError);
            }

            // Cleared so that the next failure takes the direct branch above.
            PlayerPrefs.SetInt(PLAYER_PREF_KEY, 0);
        }

        public void LinkAccount(bool force, Action onSuccess, Action<PlayFabError> onError) {
            Action<LinkGoogleAccountResult> successWrapper = _ => {
                // A successful link makes this Google Play extension the account's active one.
                account.SetActiveExtension(this);

                if (onSuccess != null) onSuccess();
            };
            // Get server auth code in order to link the account
            GetServerAuthCode(authCode => {
                // Google Play Successfully logged in
                // Link the PlayFab Account with the current Google Play Id
                playFab.LinkGoogleAccount(authCode, force, successWrapper, onError);                
            }, onError);
        }

        public void UnlinkAccount(Action onSuccess, Action<PlayFabError> onError) {
            // Replaced with a no-op so the result lambda can call it unconditionally.
            if (onSuccess == null) onSuccess = () => {};
            // The active extension is switched below as soon as the unlink request is made,
            // without waiting for its result.
            playFab.UnlinkGoogleAccount(_ => onSuccess(), onError);

            // If active set Android Device as Active extension
            if (account.Active == this) account.SetActiveExtension<AndroidDeviceIdPlatformAccount>();
        }

        #endregion IPlatformAccountExtension init/login/link

        private void GetServerAuthCode(Action<string> onResult, Action<PlayFabError> onError) {
            // If not yet signed in, this signs in non-silently and retries; both failure paths
            // become a PlayFabError with the fixed code 1074 and the status or message as text.
            if (GooglePlay.IsAuthenticated()) {
                GooglePlay.GetServerAuthCode(onResult, statusCode => onError(new PlayFabError() {
                    Error = (PlayFabErrorCode)1074,
                    ErrorMessage = statusCode.ToString()
                }));
            }
            else {
                GooglePlay.Authenticate(() => GetServerAuthCode(onResult, onError), errorMessage => onError(new PlayFabError() {
                    Error = (PlayFabErrorCode)1074,
                    ErrorMessage = errorMessage
                }));
            }
        }
    }
}
