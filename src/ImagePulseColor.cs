/*
 * While enabled, loops the Image color between its current color and Color with DOTween, and
 * restores the starting color on disable.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class ImagePulseColor : MonoBehaviour
{
    private Image image;
    public float Duration = 0.5f;
    public Color Color = Color.white;
    private Tween tween;
    private Color originalColor;
    void Awake()
    {
        image = GetComponent<Image>();
    }
    void OnEnable()
    {
        // The color is captured on every enable, so OnDisable restores the color the Image had
        // before this pulse began.
        originalColor = image.color;
        tween = image.DOColor(this.Color, this.Duration)
            .SetLoops(-1, LoopType.Yoyo)
            .Play();
    }
    void OnDisable()
    {
        tween.Kill();
        image.color = originalColor;
    }
}
