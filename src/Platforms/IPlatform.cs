namespace Platforms
{
	public interface IPlatform
	{
		/// <summary>
		/// The priority of this implementation on the platform: -1 when disabled, otherwise the
		/// highest enabled value is preferred.
		/// </summary>
		int EnabledForPlatform(PlatformType platformType);
	}
}
