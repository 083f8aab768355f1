// Engine stand-in: UI graphics (Graphic, MaskableGraphic, Image); they hold their values and render nothing.
namespace UnityEngine.UI
{
	public abstract class Graphic : EventSystems.UIBehaviour
	{
		public Color color { get; set; } = Color.white;
		public bool raycastTarget { get; set; } = true;
		static Material defaultGraphicMaterial;
		[SerializeField] Material m_Material;
		/// <summary>The graphic's material; the shared default UI material when none was set.</summary>
		public virtual Material material
		{
			get { return m_Material != null ? m_Material : defaultGraphicMaterial ?? (defaultGraphicMaterial = new Material { name = "Default UI Material" }); }
			set { m_Material = value; }
		}
		public RectTransform rectTransform { get { return transform as RectTransform; } }
		public Canvas canvas { get { return GetComponentInParent<Canvas>(); } }
		public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) { var c = color; c.a = alpha; color = c; }
		public void CrossFadeColor(Color target, float duration, bool ignoreTimeScale, bool useAlpha) { color = target; }
		public virtual void SetAllDirty() { }
		public virtual void SetVerticesDirty() { }
		public virtual void SetLayoutDirty() { }
		public virtual void SetNativeSize() { }
	}

	public abstract class MaskableGraphic : Graphic
	{
		public bool maskable { get; set; } = true;
	}

	public class Image : MaskableGraphic
	{
		public enum Type { Simple, Sliced, Tiled, Filled }
		public enum FillMethod { Horizontal, Vertical, Radial90, Radial180, Radial360 }
		public Sprite sprite { get; set; }
		public Sprite overrideSprite { get { return sprite; } set { sprite = value; } }
		public Type type { get; set; }
		public FillMethod fillMethod { get; set; }
		public float fillAmount { get; set; } = 1f;
		public bool preserveAspect { get; set; }
		public bool fillCenter { get; set; } = true;
	}
}
