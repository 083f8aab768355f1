using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The theme replaces colour tinting with animator-driven transitions, so an Animator has to be
/// present.
/// </summary>
[RequireComponent(typeof(Animator))]
public class HHButton : Button {

	/// <summary>
	/// Null theme leaves the button unchanged; the image is skinned only when the button has one.
	/// </summary>
	public void ApplyButtonEffect(HHButtonTheme effect) {
		if (null == effect) { return; }
		if (null != image) {
			image.sprite = effect.Sprite;
			image.color = effect.DefaultColor;
			image.material = effect.Material;
		}
		var animator = gameObject.GetComponent<Animator> () ?? gameObject.AddComponent<Animator> ();
		animator.runtimeAnimatorController = effect.Animator;
		transition = Button.Transition.Animation;
		// Resets trigger names to the Button defaults that the theme controller is expected to
		// use.
		animationTriggers = new AnimationTriggers ();
	}
}

public class HHButtonTheme : ScriptableObject {
	public RuntimeAnimatorController Animator;
	public Sprite Sprite;
	public Material Material;
	public Color DefaultColor = Color.white;
}
