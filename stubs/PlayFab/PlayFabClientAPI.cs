// PlayFab SDK stand-in: the client API, each call answered by the in-process server on a later frame.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using PlayFab.ClientModels;
using PlayFab.Internal;

namespace PlayFab
{
	public static partial class PlayFabClientAPI
	{
		static readonly JsonSerializer serializer = JsonSerializer.Create(new JsonSerializerSettings { Converters = { new StringEnumConverter() } });

		public static bool IsClientLoggedIn()
		{
			return ServerConnection.CurrentSession != null;
		}

		/// <summary>Runs the request on a later frame and hands its result or its error to the callbacks.</summary>
		static void Call<TResult>(Func<TResult> request, Action<TResult> resultCallback, Action<PlayFabError> errorCallback)
		{
			ServerConnection.Send(() =>
			{
				TResult result;
				try
				{
					result = request();
				}
				catch (PlayFabException e)
				{
					if (errorCallback != null)
						errorCallback(new PlayFabError { HttpCode = 400, HttpStatus = "BadRequest", Error = e.Code, ErrorMessage = e.Message });
					return;
				}
				if (resultCallback != null)
					resultCallback(result);
			});
		}

		static string Session
		{
			get { return ServerConnection.CurrentSession; }
		}

		static LoginResult StartSession(LoginResult result)
		{
			ServerConnection.Instance.SessionPlayFabId = result.PlayFabId;
			return result;
		}

		public static void LoginWithAndroidDeviceID(LoginWithAndroidDeviceIDRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
		{
			Call(() =>
			{
				if (string.IsNullOrEmpty(request.AndroidDeviceId))
					throw new PlayFabException(PlayFabErrorCode.InvalidParams, "AndroidDeviceId is required");
				return StartSession(PlayFabServer.Login(PlayFabServer.AndroidDevicePrefix + request.AndroidDeviceId, request.CreateAccount == true, request.InfoRequestParameters));
			}, resultCallback, errorCallback);
		}

		public static void LoginWithGoogleAccount(LoginWithGoogleAccountRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
		{
			Call(() => StartSession(PlayFabServer.Login(PlayFabServer.GooglePrefix + PlayFabServer.GoogleIdFromAuthCode(request.ServerAuthCode), request.CreateAccount == true, request.InfoRequestParameters)),
				resultCallback, errorCallback);
		}

		public static void LinkAndroidDeviceID(LinkAndroidDeviceIDRequest request, Action<LinkAndroidDeviceIDResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
		{
			Call(() =>
			{
				PlayFabServer.Link(Session, PlayFabServer.AndroidDevicePrefix + request.AndroidDeviceId, request.ForceLink == true, PlayFabErrorCode.LinkedDeviceAlreadyClaimed);
				return new LinkAndroidDeviceIDResult();
			}, resultCallback, errorCallback);
		}

		public static void UnlinkAndroidDeviceID(UnlinkAndroidDeviceIDRequest request, Action<UnlinkAndroidDeviceIDResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
		{
			Call(() =>
			{
				PlayFabServer.Unlink(Session, PlayFabServer.AndroidDevicePrefix + request.AndroidDeviceId);
				return new UnlinkAndroidDeviceIDResult();
			}, resultCallback, errorCallback);
		}

		public static void LinkGoogleAccount(LinkGoogleAccountRequest request, Action<LinkGoogleAccountResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
		{
			Call(() =>
			{
				PlayFabServer.Link(Session, PlayFabServer.GooglePrefix + PlayFabServer.GoogleIdFromAuthCode(request.ServerAuthCode), request.ForceLink == true, PlayFabErrorCode.LinkedAccountAlreadyClaimed);
				return new LinkGoogleAccountResult();
			}, resultCallback, errorCallback);
		}

		public static void UnlinkGoogleAccount(UnlinkGoogleAccountRequest request, Action<UnlinkGoogleAccountResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
		{
			Call(() =>
			{
				PlayFabServer.Unlink(Session, PlayFabServer.GooglePrefix);
				return new UnlinkGoogleAccountResult();
			}, resultCallback, errorCallback);
		}

		public static void GetTitleData(GetTitleDataRequest request, Action<GetTitleDataResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
		{
			Call(() => new GetTitleDataResult { Data = PlayFabServer.TitleData(request.Keys) }, resultCallback, errorCallback);
		}

		public static void GetTitleNews(GetTitleNewsRequest request, Action<GetTitleNewsResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
		{
			Call(() => new GetTitleNewsResult { News = PlayFabServer.News(request.Count ?? 10) }, resultCallback, errorCallback);
		}

		public static void GetTime(GetTimeRequest request, Action<GetTimeResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
		{
			Call(() => new GetTimeResult { Time = DateTime.UtcNow }, resultCallback, errorCallback);
		}

		/// <summary>Every player is in "All Players"; one who has paid is also in "Payers".</summary>
		public static void GetPlayerSegments(GetPlayerSegmentsRequest request, Action<GetPlayerSegmentsResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
		{
			Call(() => PlayFabServer.Update(Session, p =>
			{
				var segments = new List<GetSegmentResult> { new GetSegmentResult { Id = "all", Name = "All Players" } };
				if (p.Events.Exists(e => e.EventName == PlayFabServer.PurchaseEventName))
					segments.Add(new GetSegmentResult { Id = "payers", Name = "Payers" });
				return new GetPlayerSegmentsResult { Segments = segments };
			}), resultCallback, errorCallback);
		}

		public static void GetUserInventory(GetUserInventoryRequest request, Action<GetUserInventoryResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
		{
			Call(() => PlayFabServer.Update(Session, p => new GetUserInventoryResult
			{
				Inventory = new List<ItemInstance>(p.Inventory),
				VirtualCurrency = new Dictionary<string, int>(p.VirtualCurrency),
			}), resultCallback, errorCallback);
		}

		/// <summary>Uses up the count; an item with no uses left leaves the inventory.</summary>
		public static void ConsumeItem(ConsumeItemRequest request, Action<ConsumeItemResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
		{
			Call(() => PlayFabServer.Update(Session, p =>
			{
				var item = p.Inventory.Find(i => i.ItemInstanceId == request.ItemInstanceId);
				if (item == null)
					throw new PlayFabException(PlayFabErrorCode.ItemNotFound, "Item instance not found");
				if (request.ConsumeCount <= 0 || (item.RemainingUses ?? 0) < request.ConsumeCount)
					throw new PlayFabException(PlayFabErrorCode.NoRemainingUses, "Not enough uses remaining");
				item.RemainingUses -= request.ConsumeCount;
				if (item.RemainingUses == 0)
					p.Inventory.Remove(item);
				return new ConsumeItemResult { ItemInstanceId = item.ItemInstanceId, RemainingUses = item.RemainingUses.Value };
			}), resultCallback, errorCallback);
		}

		public static void UpdateUserData(UpdateUserDataRequest request, Action<UpdateUserDataResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
		{
			Call(() => PlayFabServer.Update(Session, p =>
			{
				if (request.Data != null)
					foreach (var kv in request.Data)
						p.UserData[kv.Key] = new UserDataRecord { Value = kv.Value, LastUpdated = DateTime.UtcNow };
				if (request.KeysToRemove != null)
					foreach (var key in request.KeysToRemove)
						p.UserData.Remove(key);
				return new UpdateUserDataResult();
			}), resultCallback, errorCallback);
		}

		public static void WritePlayerEvent(WriteClientPlayerEventRequest request, Action<WriteEventResponse> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
		{
			Call(() => PlayFabServer.Update(Session, p =>
			{
				var id = PlayFabServer.NewId();
				p.Events.Add(new PlayerEvent { EventName = request.EventName, Body = request.Body, Timestamp = DateTime.UtcNow });
				return new WriteEventResponse { EventId = id };
			}), resultCallback, errorCallback);
		}

		/// <summary>
		/// Accepts a Google Play receipt (its JSON names the productId) and grants one use of that
		/// item, as the purchase of it.
		/// </summary>
		public static void ValidateGooglePlayPurchase(ValidateGooglePlayPurchaseRequest request, Action<ValidateGooglePlayPurchaseResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
		{
			Call(() => PlayFabServer.Update(Session, p =>
			{
				string productId;
				try
				{
					productId = (string) JObject.Parse(request.ReceiptJson)["productId"];
				}
				catch (JsonException)
				{
					productId = null;
				}
				if (string.IsNullOrEmpty(productId) || string.IsNullOrEmpty(request.Signature))
					throw new PlayFabException(PlayFabErrorCode.InvalidReceipt, "Invalid receipt");
				PlayFabServer.GrantItem(p, productId, 1);
				p.Events.Add(new PlayerEvent { EventName = PlayFabServer.PurchaseEventName, Timestamp = DateTime.UtcNow, Body = new Dictionary<string, object> { { "productId", productId } } });
				return new ValidateGooglePlayPurchaseResult();
			}), resultCallback, errorCallback);
		}

		/// <summary>
		/// Runs the named server function. A function that fails or does not exist is reported in
		/// the result's Error; an object or array result is JSON text by its ToString.
		/// </summary>
		public static void ExecuteCloudScript(ExecuteCloudScriptRequest request, Action<ExecuteCloudScriptResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
		{
			Call(() => PlayFabServer.Update(Session, p => PlayFabServer.RunCloudScript(p, request)), resultCallback, errorCallback);
		}

		/// <summary>As ExecuteCloudScript, with FunctionResult converted to TOut.</summary>
		public static void ExecuteCloudScript<TOut>(ExecuteCloudScriptRequest request, Action<ExecuteCloudScriptResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
		{
			Call(() => PlayFabServer.Update(Session, p =>
			{
				var result = PlayFabServer.RunCloudScript(p, request);
				if (result.FunctionResult != null)
					result.FunctionResult = JToken.FromObject(result.FunctionResult, serializer).ToObject<TOut>(serializer);
				return result;
			}), resultCallback, errorCallback);
		}
	}
}
