/*
 * Scrolls a RawImage's UV offset from zero toward UVTarget and wraps back to zero; Speed is cycles
 * per second.
 */
using UnityEngine;
using UnityEngine.UI;

public class RawImageAnimation : MonoBehaviour {
    public Vector2 UVTarget;
    public float Speed = 1;

    private RawImage img;
    
    void Start () {
        img = GetComponent<RawImage>();
    }
    
    void Update () {
        var time = Time.time * Speed % 1;
        img.uvRect = new Rect(Mathf.Lerp(0, UVTarget.x, time), Mathf.Lerp(0, UVTarget.y, time), 1, 1);
    }
}
