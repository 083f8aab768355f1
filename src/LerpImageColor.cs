/*
 * Each frame, eases the Image color toward the color it had at Start, pulling back any color set
 * by other code.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class LerpImageColor : MonoBehaviour
{
    private Color targetColor;
    private Image target;
    [Range(1, 10)] public float Speed = 1;

    // Use this for initialization
    void Start()
    {
        target = GetComponent<Image>();
        targetColor = target.color;
    }

    void Update()
    {
        // Each frame covers deltaTime×Speed of the remaining gap. At 60 fps with Speed 1, that is
        // about 1.7% per frame.
        target.color = Color.Lerp(target.color, targetColor, Time.deltaTime * Speed);
    }
}
