// FullInspector replacement: BaseBehavior, BaseScriptableObject, fiValue<T> and the inspector attributes; headless there is no inspector, so the attributes only mark members.
using System;
using UnityEngine;

namespace FullInspector
{
	/// <summary>A MonoBehaviour whose fields the inspector edits; subclasses override Awake and call the base.</summary>
	public class BaseBehavior : MonoBehaviour
	{
		protected virtual void Awake() { }
	}

	/// <summary>A data asset whose fields the inspector edits.</summary>
	public class BaseScriptableObject : ScriptableObject { }

	/// <summary>Holds a value of any type in a serialized field.</summary>
	[Serializable]
	public class fiValue<T>
	{
		public T Value;
	}

	/// <summary>Shows the member only while the named member of the object is true.</summary>
	public sealed class InspectorShowIfAttribute : Attribute
	{
		public string ConditionalMemberName;
		public InspectorShowIfAttribute(string conditionalMemberName) { ConditionalMemberName = conditionalMemberName; }
	}

	public sealed class InspectorHeaderAttribute : Attribute
	{
		public string Header;
		public InspectorHeaderAttribute(string header) { Header = header; }
	}

	/// <summary>Offers only values from min to max in the inspector; values set in code are not clamped.</summary>
	public sealed class InspectorRangeAttribute : Attribute
	{
		public float Min, Max;
		public InspectorRangeAttribute(float min, float max) { Min = min; Max = max; }
	}

	public sealed class InspectorTooltipAttribute : Attribute
	{
		public string Tooltip;
		public InspectorTooltipAttribute(string tooltip) { Tooltip = tooltip; }
	}

	/// <summary>Keeps the member out of serialization.</summary>
	public sealed class NotSerializedAttribute : Attribute { }

	/// <summary>Shows a method as a button in the inspector.</summary>
	public sealed class InspectorButtonAttribute : Attribute { }
}
