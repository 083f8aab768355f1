// PlayFab SDK stand-in: the client request and result models the game uses (PlayFab.ClientModels, PlayFab.SharedModels).
using System;
using System.Collections.Generic;

namespace PlayFab.SharedModels
{
	public class PlayFabRequestCommon { }
	public class PlayFabResultCommon { }
}

namespace PlayFab.ClientModels
{
	using PlayFab.SharedModels;

	public class GetPlayerCombinedInfoRequestParams
	{
		public bool GetUserAccountInfo;
		public bool GetUserData;
		public bool GetUserInventory;
		public bool GetUserReadOnlyData;
		public bool GetUserVirtualCurrency;
	}

	public class GetPlayerCombinedInfoResultPayload
	{
		public UserAccountInfo AccountInfo;
		public Dictionary<string, UserDataRecord> UserData;
		public Dictionary<string, UserDataRecord> UserReadOnlyData;
		public List<ItemInstance> UserInventory;
		public Dictionary<string, int> UserVirtualCurrency;
	}

	public class UserAccountInfo
	{
		public string PlayFabId;
		public DateTime Created;
		public UserAndroidDeviceInfo AndroidDeviceInfo;
		public UserGoogleInfo GoogleInfo;
	}

	public class UserAndroidDeviceInfo { public string AndroidDeviceId; }
	public class UserGoogleInfo { public string GoogleId; }

	public class UserDataRecord
	{
		public string Value;
		public DateTime LastUpdated;
	}

	public class ItemInstance
	{
		public string ItemId;
		public string ItemInstanceId;
		public string ItemClass;
		public string DisplayName;
		public DateTime? PurchaseDate;
		public int? RemainingUses;
		public uint UnitPrice;
		public string UnitCurrency;
	}

	public class LoginResult : PlayFabResultCommon
	{
		public string PlayFabId;
		public string SessionTicket;
		public bool NewlyCreated;
		public DateTime? LastLoginTime;
		public GetPlayerCombinedInfoResultPayload InfoResultPayload;
	}

	public class LoginWithAndroidDeviceIDRequest : PlayFabRequestCommon
	{
		public string AndroidDeviceId;
		public bool? CreateAccount;
		public GetPlayerCombinedInfoRequestParams InfoRequestParameters;
	}

	public class LoginWithGoogleAccountRequest : PlayFabRequestCommon
	{
		public string ServerAuthCode;
		public bool? CreateAccount;
		public GetPlayerCombinedInfoRequestParams InfoRequestParameters;
	}

	public class LinkAndroidDeviceIDRequest : PlayFabRequestCommon
	{
		public string AndroidDeviceId;
		public bool? ForceLink;
	}
	public class LinkAndroidDeviceIDResult : PlayFabResultCommon { }

	public class UnlinkAndroidDeviceIDRequest : PlayFabRequestCommon
	{
		public string AndroidDeviceId;
	}
	public class UnlinkAndroidDeviceIDResult : PlayFabResultCommon { }

	public class LinkGoogleAccountRequest : PlayFabRequestCommon
	{
		public string ServerAuthCode;
		public bool? ForceLink;
	}
	public class LinkGoogleAccountResult : PlayFabResultCommon { }

	public class UnlinkGoogleAccountRequest : PlayFabRequestCommon { }
	public class UnlinkGoogleAccountResult : PlayFabResultCommon { }

	public class ExecuteCloudScriptRequest : PlayFabRequestCommon
	{
		public string FunctionName;
		public object FunctionParameter;
	}

	public class ScriptExecutionError
	{
		public string Error;
		public string Message;
		public string StackTrace;
	}

	public class ExecuteCloudScriptResult : PlayFabResultCommon
	{
		public string FunctionName;
		/// <summary>A bool, number or string as is; an object or array as JSON whose ToString is its text; a T for the generic call.</summary>
		public object FunctionResult;
		public ScriptExecutionError Error;
		public List<LogStatement> Logs;
	}

	public class LogStatement { }

	public class GetTitleDataRequest : PlayFabRequestCommon
	{
		public List<string> Keys;
	}
	public class GetTitleDataResult : PlayFabResultCommon
	{
		public Dictionary<string, string> Data;
	}

	public class GetTitleNewsRequest : PlayFabRequestCommon
	{
		public int? Count;
	}
	public class GetTitleNewsResult : PlayFabResultCommon
	{
		public List<TitleNewsItem> News;
	}
	public class TitleNewsItem
	{
		public string NewsId;
		public string Title;
		public string Body;
		public DateTime Timestamp;
	}

	public class GetTimeRequest : PlayFabRequestCommon { }
	public class GetTimeResult : PlayFabResultCommon
	{
		public DateTime Time;
	}

	public class GetPlayerSegmentsRequest : PlayFabRequestCommon { }
	public class GetPlayerSegmentsResult : PlayFabResultCommon
	{
		public List<GetSegmentResult> Segments;
	}
	public class GetSegmentResult
	{
		public string Id;
		public string Name;
	}

	public class GetUserInventoryRequest : PlayFabRequestCommon { }
	public class GetUserInventoryResult : PlayFabResultCommon
	{
		public List<ItemInstance> Inventory;
		public Dictionary<string, int> VirtualCurrency;
	}

	public class ConsumeItemRequest : PlayFabRequestCommon
	{
		public string ItemInstanceId;
		public int ConsumeCount;
	}
	public class ConsumeItemResult : PlayFabResultCommon
	{
		public string ItemInstanceId;
		public int RemainingUses;
	}

	public class UpdateUserDataRequest : PlayFabRequestCommon
	{
		public Dictionary<string, string> Data;
		public List<string> KeysToRemove;
	}
	public class UpdateUserDataResult : PlayFabResultCommon { }

	public class WriteClientPlayerEventRequest : PlayFabRequestCommon
	{
		public string EventName;
		public Dictionary<string, object> Body;
	}
	public class WriteEventResponse : PlayFabResultCommon
	{
		public string EventId;
	}

	public class ValidateGooglePlayPurchaseRequest : PlayFabRequestCommon
	{
		public string ReceiptJson;
		public string Signature;
	}
	public class ValidateGooglePlayPurchaseResult : PlayFabResultCommon { }
}
