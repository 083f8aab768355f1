namespace Platforms
{
	/// <summary>
	/// The platform the game runs on. Serialized in views, so existing values keep their numbers.
	/// </summary>
	public enum PlatformType
	{
		None	= 0,
		Android	= 1,
	}
}
