namespace AdComm
{
	/// <summary>
	/// Published once the final save before quitting has finished, just before the application quits.
	/// </summary>
	public struct GameShutdownEvent
	{
	}
}
