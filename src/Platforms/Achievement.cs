/*
 * Holds an achievement's name, description and whether it has been achieved.
 */
namespace Platforms
{
	public class Achievement
	{
		public string	Name;
		public string	Description;
		public bool		Achieved;

		public Achievement(string name, string desc)
		{
			Name		= name;
			Description	= desc;
		}
	}
}
