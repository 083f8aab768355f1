// PlayFab SDK stand-in: the error a failed call reports (PlayFabError, PlayFabErrorCode).
using System.Collections.Generic;

namespace PlayFab
{
	public enum PlayFabErrorCode
	{
		Success = 0,
		UnknownError = 1,
		InvalidParams = 1000,
		AccountNotFound = 1001,
		NotAuthenticated = 1002,
		ItemNotFound = 1047,
		InvalidReceipt = 1080,
		LinkedAccountAlreadyClaimed = 1011,
		LinkedDeviceAlreadyClaimed = 1012,
		DeviceAlreadyLinked = 1013,
		LinkedIdentifierAlreadyClaimed = 1014,
		AccountNotLinked = 1015,
		NoRemainingUses = 1101,
		InsufficientFunds = 1102,
		StoreNotFound = 1103,
		WrongPrice = 1104,
		WrongVirtualCurrency = 1105,
	}

	public class PlayFabError
	{
		public int HttpCode;
		public string HttpStatus;
		public PlayFabErrorCode Error;
		public string ErrorMessage;

		public string GenerateErrorReport()
		{
			return string.Format("{0} ({1}): {2}", Error, (int) Error, ErrorMessage);
		}

		public override string ToString()
		{
			return GenerateErrorReport();
		}
	}
}
