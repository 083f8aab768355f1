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
	}

	public abstract class MaskableGraphic : Graphic
	{
	}

	public class Image : MaskableGraphic
	{
		public enum Type { Simple, Sliced, Tiled, Filled }
		public Sprite sprite { get; set; }
		public Type type { get; set; }
		public float fillAmount { get; set; } = 1f;
	}
}
