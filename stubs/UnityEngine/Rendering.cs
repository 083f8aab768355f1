// Engine stand-in: rendering helpers the UI code calls (RectTransformUtility, Material.SetFloat) and the camera image effect Vortex (UnityStandardAssets.ImageEffects); screen and UI space are one, nothing renders.
namespace UnityEngine
{
	public static class RectTransformUtility
	{
		/// <summary>The screen point in the rect's local space; screen space is the overlay canvas's space here, so the camera is not used.</summary>
		public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
		{
			localPoint = rect.InverseTransformPoint(screenPoint);
			return true;
		}
	}

	public static class MaterialShaderProperties
	{
		/// <summary>Sets a shader property; with no shader run, the value is not kept.</summary>
		public static void SetFloat(this Material material, string name, float value) { }
	}
}

namespace UnityStandardAssets.ImageEffects
{
	public class Vortex : UnityEngine.MonoBehaviour
	{
		public float angle = 50f;
	}
}
