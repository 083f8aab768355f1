/*
 * Thin callback wrapper over the Google Play Games plugin for sign-in, server auth codes, cloud
 * saved games and achievement progress. Init must be called before anything else, because it sets
 * the logger the callbacks use and configures and activates PlayGamesPlatform, whose Instance
 * every method calls. Plugin results are turned into success and error delegates or, for saved
 * games, into a SavedGameResult struct holding the status, metadata and bytes.
 */
using System;

using GooglePlayGames;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;

namespace Platforms {

    public class GooglePlayWrapper {

        private Logger.Logger logger;

        /// <summary>
        /// Every SavedGameResult built in this class has a non-null Bytes: the two-argument
        /// constructor supplies an empty array, and ReadBinaryData replaces null data before using
        /// the three-argument one.
        /// </summary>
        public struct SavedGameResult {
            public SavedGameRequestStatus Status;
            public ISavedGameMetadata Metadata;
            public byte[] Bytes;

            public SavedGameResult(SavedGameRequestStatus status, ISavedGameMetadata metadata) {
                Status = status;
                Metadata = metadata;
                Bytes = new byte[0];
            }

            public SavedGameResult(SavedGameRequestStatus status, ISavedGameMetadata metadata, byte[] bytes) {
                Status = status;
                Metadata = metadata;
                Bytes = bytes;
            }
        }

        public void Init() {
            logger = Logger.Logger.GetLogger(this);

            // Configure and create a singleton instance of the PlayGamesClientFactory using the specified configuration.
            var config = new PlayGamesClientConfiguration.Builder()
                .AddOauthScope("Profile")
                .Build();
            PlayGamesPlatform.InitializeInstance(config);
            // Plugin debug logging is on only when this logger's level is Debug or Trace.
            PlayGamesPlatform.DebugLogEnabled = logger.CurrentLevel == Logger.LogLevel.Debug || logger.CurrentLevel == Logger.LogLevel.Trace;
            // Activates the PlayGamesPlatform instance for social interactions (log-in, achievement, etc).
            PlayGamesPlatform.Activate();   
        }

        public void Authenticate(Action onSuccess, Action<string> onError) {
            // Signs in with silent set to false; the sign-in flows in GooglePlayPlatformAccount
            // use this overload.
            Authenticate(false, onSuccess, onError);
        }

        public void Authenticate(bool silent, Action onSuccess, Action<string> onError) {
            PlayGamesPlatform.Instance.Authenticate(
                (success, error) => {
                // Null callbacks are skipped, so callers may pass either one as null.
                if(success) {
                    if(onSuccess != null)onSuccess();
                } else {
                    if(onError != null) onError(error);
                }
            }, silent);
        }

        public bool IsAuthenticated() {
            return PlayGamesPlatform.Instance.IsAuthenticated();
        }

        public void SignOut() {
            PlayGamesPlatform.Instance.SignOut();
        }

        public void GetServerAuthCode(Action<string> onSuccess, Action<CommonStatusCodes> onError) {
            PlayGamesPlatform.Instance.GetServerAuthCode(
                (status, code) => {
                    logger.Trace("CommonStatusCode=[{0}], code=[{1}]", status, code);
                    // SuccessCached counts as success as well; any other status goes to onError.
                    if(status == CommonStatusCodes.Success || status == CommonStatusCodes.SuccessCached) {
                        if(onSuccess != null) onSuccess(code);
                    } else {
                        if(onError != null) onError(status);
                    }
                }
            );
        }

        /// <summary>
        /// Unlike the sign-in methods, onComplete is invoked without a null check, so it must be
        /// provided; here and in CommitUpdate the result carries an empty byte array.
        /// </summary>
        public void OpenFile(string fileName, DataSource dataSource, ConflictResolutionStrategy conflictResolutionStrategy, Action<SavedGameResult> onComplete) {
            PlayGamesPlatform.Instance.SavedGame.OpenWithAutomaticConflictResolution(fileName, dataSource, conflictResolutionStrategy, (status, metadata) => {
                logger.Debug("OpenFile status=[{0}]", status);
                onComplete(new SavedGameResult(status, metadata));
            });
        }

        public void ReadBinaryData(ISavedGameMetadata metadata, Action<SavedGameResult> onComplete) {
            PlayGamesPlatform.Instance.SavedGame.ReadBinaryData(metadata, (status, bytes) => {
                // A failed read passes null data; the result carries an empty array instead.
                bytes = bytes ?? new byte[0];
                logger.Debug("ReadBinaryData status=[{0}], bytes.Length=[{1}]", status, bytes.Length);
                onComplete(new SavedGameResult(status, metadata, bytes));
            });
        }

        /// <summary>
        /// Builds a metadata update with the total play time and description, then commits the
        /// data; the result carries the metadata the plugin returns.
        /// </summary>
        public void CommitUpdate(ISavedGameMetadata originalMetadata, TimeSpan totalPlayTime, string description, byte[] data, Action<SavedGameResult> onComplete) {
            var updateForMetadata = new SavedGameMetadataUpdate.Builder()
                .WithUpdatedPlayedTime(totalPlayTime)
                .WithUpdatedDescription(description)
                .Build();

            PlayGamesPlatform.Instance.SavedGame.CommitUpdate(originalMetadata, updateForMetadata, data, (status, metadata) => {
                logger.Debug("CommitUpdate status=[{0}]", status);
                onComplete(new SavedGameResult(status, metadata));
            });
        }

        /// <summary>
        /// No callback: the delete is requested and its outcome is not reported.
        /// </summary>
        public void DeleteSaveGame(ISavedGameMetadata metadata) {
            PlayGamesPlatform.Instance.SavedGame.Delete(metadata);
        }

        /// <summary>
        /// Passed straight to the plugin; onResult receives its success flag.
        /// </summary>
        public void ReportProgress(string achievementId, double progress, Action<bool> onResult) {
            PlayGamesPlatform.Instance.ReportProgress(achievementId, progress, onResult);
        }
    }
}
