/*
 * Wraps the static PlayFabClientAPI calls the game uses, each as one method that builds the
 * request from its arguments and takes result and error callbacks. Every error callback is wrapped
 * by OnError, so a failure is always logged with the call's name before the caller's own handler,
 * if any, runs. Result callbacks are passed through unchanged. Both logins send the shared
 * StandardLoginRequestParams instance, so a change to it applies to every later login.
 */
using System;
using System.Collections.Generic;
using PlayFab;
using PlayFab.ClientModels;

namespace Platforms
{
	/// <summary>
	/// The game's calls to the PlayFab client API, callback style. Every login asks for the
	/// StandardLoginRequestParams payload; an error without an error callback is logged.
	/// </summary>
	public class PlayFabWrapper
	{
		/// <summary>
		/// A failed PlayFab call as an exception, carrying the error.
		/// </summary>
		public class Exception : System.Exception
		{
			public readonly PlayFabError Error;

			/// <summary>
			/// A null error gives the fixed message "PlayFab error"; otherwise the message is the
			/// error's GenerateErrorReport text, and Error keeps the error itself.
			/// </summary>
			public Exception(PlayFabError error) : base(error == null ? "PlayFab error" : error.GenerateErrorReport())
			{
				Error = error;
			}
		}

		private readonly Logger.Logger logger;

		/// <summary>
		/// The login payload asked for by every LoginWith* call.
		/// </summary>
		public GetPlayerCombinedInfoRequestParams StandardLoginRequestParams = new GetPlayerCombinedInfoRequestParams();

		public PlayFabWrapper()
		{
			logger = Logger.Logger.GetLogger(this);
		}

		public bool IsClientLoggedIn()
		{
			return PlayFabClientAPI.IsClientLoggedIn();
		}

		public void LoginWithAndroidDeviceId(string deviceId, Action<LoginResult> onResult, Action<PlayFabError> onError)
		{
			logger.Trace("Logging in with Android device id [{0}]...", deviceId);
			// CreateAccount true: a device id unknown to PlayFab makes a new player account
			// instead of failing, so one call both signs up and signs in.
			PlayFabClientAPI.LoginWithAndroidDeviceID(new LoginWithAndroidDeviceIDRequest
			{
				AndroidDeviceId			= deviceId,
				CreateAccount			= true,
				InfoRequestParameters	= StandardLoginRequestParams,
			}, onResult, OnError("LoginWithAndroidDeviceID", onError));
		}

		public void LoginWithGoogleAccount(string serverAuthCode, Action<LoginResult> onResult, Action<PlayFabError> onError)
		{
			logger.Trace("Logging in with Google account...");
			// As with the device login, a Google account not yet linked gets a new player account.
			PlayFabClientAPI.LoginWithGoogleAccount(new LoginWithGoogleAccountRequest
			{
				ServerAuthCode			= serverAuthCode,
				CreateAccount			= true,
				InfoRequestParameters	= StandardLoginRequestParams,
			}, onResult, OnError("LoginWithGoogleAccount", onError));
		}

		public void LinkAndroidDeviceId(string deviceId, bool force, Action<LinkAndroidDeviceIDResult> onResult, Action<PlayFabError> onError)
		{
			// With force set, PlayFab takes the device id away from any other account linked to
			// it; without force, such a link makes the call fail.
			PlayFabClientAPI.LinkAndroidDeviceID(new LinkAndroidDeviceIDRequest { AndroidDeviceId = deviceId, ForceLink = force }, onResult, OnError("LinkAndroidDeviceID", onError));
		}

		public void UnlinkAndroidDeviceId(Action<UnlinkAndroidDeviceIDResult> onResult, Action<PlayFabError> onError)
		{
			// The id comes from Unity's SystemInfo, not from an argument, so this always unlinks
			// the current device's id.
			PlayFabClientAPI.UnlinkAndroidDeviceID(new UnlinkAndroidDeviceIDRequest { AndroidDeviceId = UnityEngine.SystemInfo.deviceUniqueIdentifier }, onResult, OnError("UnlinkAndroidDeviceID", onError));
		}

		public void LinkGoogleAccount(string serverAuthCode, bool force, Action<LinkGoogleAccountResult> onResult, Action<PlayFabError> onError)
		{
			PlayFabClientAPI.LinkGoogleAccount(new LinkGoogleAccountRequest { ServerAuthCode = serverAuthCode, ForceLink = force }, onResult, OnError("LinkGoogleAccount", onError));
		}

		public void UnlinkGoogleAccount(Action<UnlinkGoogleAccountResult> onResult, Action<PlayFabError> onError)
		{
			PlayFabClientAPI.UnlinkGoogleAccount(new UnlinkGoogleAccountRequest(), onResult, OnError("UnlinkGoogleAccount", onError));
		}

		/// <summary>
		/// onError defaults to null; a failure is still logged by OnError.
		/// </summary>
		public void ExecuteCloudScript(string functionName, Action<ExecuteCloudScriptResult> onResult, Action<PlayFabError> onError = null)
		{
			ExecuteCloudScript(functionName, null, onResult, onError);
		}

		public void ExecuteCloudScript(string functionName, object args, Action<ExecuteCloudScriptResult> onResult, Action<PlayFabError> onError)
		{
			logger.Trace("Executing cloud script [{0}]...", functionName);
			// A null args sends no FunctionParameter. An error thrown by the script itself does
			// not reach onError: PlayFab reports it in the result's Error, and onError gets only
			// errors of the call.
			PlayFabClientAPI.ExecuteCloudScript(new ExecuteCloudScriptRequest { FunctionName = functionName, FunctionParameter = args }, onResult, OnError(functionName, onError));
		}

		/// <summary>
		/// As ExecuteCloudScript, with FunctionResult already deserialized to T.
		/// </summary>
		public void ExecuteCloudScript<T>(string functionName, object args, Action<ExecuteCloudScriptResult> onResult, Action<PlayFabError> onError)
		{
			logger.Trace("Executing cloud script [{0}]...", functionName);
			// Forwards to PlayFab's generic overload, which deserializes FunctionResult to T; the
			// callback still receives an ExecuteCloudScriptResult.
			PlayFabClientAPI.ExecuteCloudScript<T>(new ExecuteCloudScriptRequest { FunctionName = functionName, FunctionParameter = args }, onResult, OnError(functionName, onError));
		}

		public void GetTitleData(string key, Action<GetTitleDataResult> onResult, Action<PlayFabError> onError)
		{
			// Asks for one key only.
			PlayFabClientAPI.GetTitleData(new GetTitleDataRequest { Keys = new List<string> { key } }, onResult, OnError("GetTitleData", onError));
		}

		public void GetTitleNews(int count, Action<GetTitleNewsResult> onResult, Action<PlayFabError> onError)
		{
			PlayFabClientAPI.GetTitleNews(new GetTitleNewsRequest { Count = count }, onResult, OnError("GetTitleNews", onError));
		}

		public void GetTime(Action<GetTimeResult> onResult, Action<PlayFabError> onError)
		{
			PlayFabClientAPI.GetTime(new GetTimeRequest(), onResult, OnError("GetTime", onError));
		}

		public void GetPlayerSegments(Action<GetPlayerSegmentsResult> onResult, Action<PlayFabError> onError)
		{
			PlayFabClientAPI.GetPlayerSegments(new GetPlayerSegmentsRequest(), onResult, OnError("GetPlayerSegments", onError));
		}

		public void GetUserInventory(Action<GetUserInventoryResult> onResult, Action<PlayFabError> onError)
		{
			PlayFabClientAPI.GetUserInventory(new GetUserInventoryRequest(), onResult, OnError("GetUserInventory", onError));
		}

		public void ConsumeItem(string itemInstanceId, int count, Action<ConsumeItemResult> onResult, Action<PlayFabError> onError)
		{
			PlayFabClientAPI.ConsumeItem(new ConsumeItemRequest { ItemInstanceId = itemInstanceId, ConsumeCount = count }, onResult, OnError("ConsumeItem", onError));
		}

		public void UpdateUserData(string key, string value, Action<UpdateUserDataResult> onResult, Action<PlayFabError> onError)
		{
			// Writes one key per call; the player's other data keys are left as they are.
			PlayFabClientAPI.UpdateUserData(new UpdateUserDataRequest { Data = new Dictionary<string, string> { { key, value } } }, onResult, OnError("UpdateUserData", onError));
		}

		public void GetCatalogItems(Action<GetCatalogItemsResult> onResult, Action<PlayFabError> onError)
		{
			PlayFabClientAPI.GetCatalogItems(new GetCatalogItemsRequest(), onResult, OnError("GetCatalogItems", onError));
		}

		public void GetStoreItems(string storeId, Action<GetStoreItemsResult> onResult, Action<PlayFabError> onError)
		{
			PlayFabClientAPI.GetStoreItems(new GetStoreItemsRequest { StoreId = storeId }, onResult, OnError("GetStoreItems", onError));
		}

		public void PurchaseItem(string itemId, string currency, int price, string storeId, Action<PurchaseItemResult> onResult, Action<PlayFabError> onError)
		{
			// Price is the price the client expects; PlayFab rejects the purchase when it differs
			// from the store's price in that currency.
			PlayFabClientAPI.PurchaseItem(new PurchaseItemRequest { ItemId = itemId, VirtualCurrency = currency, Price = price, StoreId = storeId }, onResult, OnError("PurchaseItem", onError));
		}

		public void ValidateGooglePlayPurchase(string receiptJson, string signature, Action<ValidateGooglePlayPurchaseResult> onResult, Action<PlayFabError> onError)
		{
			PlayFabClientAPI.ValidateGooglePlayPurchase(new ValidateGooglePlayPurchaseRequest { ReceiptJson = receiptJson, Signature = signature }, onResult, OnError("ValidateGooglePlayPurchase", onError));
		}

		public void WritePlayerEvent(string eventName, Dictionary<string, object> body, Action<WriteEventResponse> onResult = null, Action<PlayFabError> onError = null)
		{
			// Both callbacks default to null, for events sent and forgotten; a failure is then
			// only logged.
			PlayFabClientAPI.WritePlayerEvent(new WriteClientPlayerEventRequest { EventName = eventName, Body = body }, onResult, OnError("WritePlayerEvent", onError));
		}

		/// <summary>
		/// Logs the failed call, then hands the error on.
		/// </summary>
		private Action<PlayFabError> OnError(string call, Action<PlayFabError> onError)
		{
			// Builds a new handler per call, capturing the name used in the log, which for cloud
			// scripts is the function name. The handler is returned even for a null onError, which
			// is why an unhandled failure is still logged.
			return error =>
			{
				logger.Warning("[{0}] failed: [{1}]", call, error.GenerateErrorReport());
				if (onError != null)
					onError(error);
			};
		}
	}
}
