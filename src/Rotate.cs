/*
 * Rotates every frame by Angle scaled by Speed and frame time, so at Speed 1 Angle is degrees per
 * second.
 */
using UnityEngine;

public class Rotate : MonoBehaviour
{
    public Space Space;
    public float Speed = 1f;
    [Tooltip("Angles to rotate.  Use higher values to adjust speed and ratio.")]
    public Vector3 Angle = Vector3.zero;

    void Update()
    {
        transform.Rotate(Angle * (Time.deltaTime * Speed), Space);
    }
}
