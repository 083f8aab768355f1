/*
 * Moves the object back and forth along world X or Y from where it was at Start.
 */
using UnityEngine;

public class Bounce : MonoBehaviour
{
    public float Speed;
    public float Distance;
    public bool Vertical;
    public bool NegativeDirection;
    Vector3 initialPosition;

    private void Start()
    {
        initialPosition = transform.position;
    }

    private void Update()
    {
        // PingPong runs from 0 up to Distance and back. For example, with Speed 2 and Distance 1
        // at time 0.75, PingPong(1.5, 1) gives 0.5.
        float distance = Mathf.PingPong(Time.time * Speed, Distance);
        if (NegativeDirection)
        {
            distance *= -1;
        }

        var x = initialPosition.x;
        var y = initialPosition.y;
        if (Vertical)
        {
            // The offset is subtracted, so by default the object moves down or left;
            // NegativeDirection flips it to up or right.
            y -= distance;
        }
        else
        {
            x -= distance;
        }

        transform.position = new Vector3(x, y, initialPosition.z);
    }
}
