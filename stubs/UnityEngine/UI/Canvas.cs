// Engine stand-in: the canvas companions (CanvasGroup, CanvasScaler, GraphicRaycaster, RawImage); they hold their values and render nothing.
using UnityEngine.EventSystems;

namespace UnityEngine
{
	public sealed class CanvasGroup : Behaviour
	{
		[SerializeField] float m_Alpha = 1f;
		[SerializeField] bool m_Interactable = true;
		[SerializeField] bool m_BlocksRaycasts = true;
		public float alpha { get { return m_Alpha; } set { m_Alpha = Mathf.Clamp01(value); } }
		public bool interactable { get { return m_Interactable; } set { m_Interactable = value; } }
		public bool blocksRaycasts { get { return m_BlocksRaycasts; } set { m_BlocksRaycasts = value; } }
	}
}

namespace UnityEngine.UI
{
	public class CanvasScaler : UIBehaviour
	{
		[SerializeField] float m_MatchWidthOrHeight;
		public float matchWidthOrHeight { get { return m_MatchWidthOrHeight; } set { m_MatchWidthOrHeight = value; } }
	}

	/// <summary>
	/// This is empty in this stub, unlike Unity's GraphicRaycaster, which raycasts against the
	/// canvas's graphics under the pointer.
	/// </summary>
	public class GraphicRaycaster : UIBehaviour { }

	public class RawImage : MaskableGraphic
	{
		[SerializeField] Rect m_UVRect = new Rect(0, 0, 1, 1);
		public Rect uvRect { get { return m_UVRect; } set { m_UVRect = value; } }
	}
}
