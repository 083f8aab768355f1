// Google Play Games stand-in: the client configuration and status codes (GooglePlayGames.BasicApi).
using System.Collections.Generic;

namespace GooglePlayGames.BasicApi
{
	public enum CommonStatusCodes
	{
		SuccessCached = -1,
		Success = 0,
		SignInRequired = 4,
	}

	public enum DataSource
	{
	}

	public class PlayGamesClientConfiguration
	{
		public readonly List<string> Scopes;

		PlayGamesClientConfiguration(List<string> scopes)
		{
			Scopes = scopes;
		}

		public class Builder
		{
			readonly List<string> scopes = new List<string>();

			public Builder AddOauthScope(string scope)
			{
				scopes.Add(scope);
				return this;
			}

			public PlayGamesClientConfiguration Build()
			{
				return new PlayGamesClientConfiguration(new List<string>(scopes));
			}
		}
	}
}
