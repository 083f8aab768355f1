/*
 * A Unity property attribute that carries an optional enum name, which the parameterless
 * constructor leaves null.
 */
using UnityEngine;

namespace Platforms.Attributes
{
	public class EnumFlag : PropertyAttribute
	{
		public string enumName;

		public EnumFlag() { }

		public EnumFlag(string name)
		{
			enumName = name;
		}
	}
}
