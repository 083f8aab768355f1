using PlayFab;

namespace Platforms
{
	public static class PlayFabExtensions
	{
		/// <summary>
		/// Wraps the error in a PlayFabWrapper.Exception, so observers can report it and handlers
		/// can get the error back.
		/// </summary>
		public static System.Exception ToException(this PlayFabError error)
		{
			return new PlayFabWrapper.Exception(error);
		}
	}
}
