using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Platforms
{
	/// <summary>
	/// Builds the platform objects once, from the implementations enabled on the running platform,
	/// highest priority first.
	/// </summary>
	public static partial class Helper
	{
		private static PlatformAccount platformAccount;
		private static IPlatformStore platformStore;
		private static PlatformAd platformAd;

		public static PlatformType GetPlatformType()
		{
			return Application.platform == RuntimePlatform.Android ? PlatformType.Android : PlatformType.None;
		}

		public static PlatformAccount GetPlatformAccount()
		{
			if (platformAccount == null)
			{
				var enabled = Enabled(new IPlatformAccountExtension[]
				{
					new GooglePlayPlatformAccount(),
					new AndroidDeviceIdPlatformAccount(),
				});

				platformAccount = new PlatformAccount(new PlayFabWrapper(), enabled);
			}

			return platformAccount;
		}

		/// <summary>
		/// The store on the account's logins; its extensions that are enabled here take part.
		/// </summary>
		public static IPlatformStore GetPlatformStore()
		{
			if (platformStore == null)
			{
				platformStore = new PlatformStore(GetPlatformAccount(), GetPlatformType(), new IPlatformStoreExtension[]
				{
					new Store.AndroidStore(),
				});
			}

			return platformStore;
		}

		public static PlatformAd GetPlatformAd()
		{
			if (platformAd == null)
				platformAd = new PlatformAd();

			return platformAd;
		}

		/// <summary>
		/// The implementations enabled on this platform, highest priority first; throws when none is.
		/// </summary>
		private static List<T> Enabled<T>(IEnumerable<T> implementations) where T : IPlatform
		{
			var platform = GetPlatformType();
			var enabled = implementations
				.Where(i => i.EnabledForPlatform(platform) >= 0)
				.OrderByDescending(i => i.EnabledForPlatform(platform))
				.ToList();

			if (enabled.Count == 0)
				throw new PlatformHelperException(string.Format("No [{0}] enabled for platform [{1}]", typeof(T).Name, platform));

			return enabled;
		}
	}
}
