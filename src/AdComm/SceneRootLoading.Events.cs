namespace AdComm
{
	public partial class SceneRootLoading
	{
		/// <summary>
		/// Published when the loading screen has faded out, before the loading scene unloads.
		/// </summary>
		public struct SceneRootLoadingCompleteEvent
		{
		}
	}
}
