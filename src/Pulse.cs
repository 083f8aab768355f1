/*
 * Oscillates the scale on each axis between its starting scale and ScaleTo using Mathf.PingPong,
 * and restores the starting scale when destroyed.
 */
using UnityEngine;

public class Pulse : MonoBehaviour
{
	private Vector3 originalSize;
	public float Speed = .5f;
	public Vector3 ScaleTo = new Vector3 ( 1.1f , 1.1f , 1f );
	private Vector3 ScaleDiff;

	private void Start ()
	{
		originalSize = transform.localScale;
	}

	void Update ()
	{
		ScaleDiff = ScaleTo - originalSize;

		// PingPong swings from 0 to the axis difference at Speed units per second; for example, a
		// start of 1 and a target of 1.1 swing between 1 and 1.1. A zero difference yields NaN,
		// which is replaced by 0 below.
		var moveX = Mathf.PingPong ( Time.time * Speed , ScaleDiff.x );
		var moveY = Mathf.PingPong ( Time.time * Speed , ScaleDiff.y );
		var moveZ = Mathf.PingPong ( Time.time * Speed , ScaleDiff.z );

		moveX = !float.IsNaN ( moveX ) ? moveX : 0;
		moveY = !float.IsNaN ( moveY ) ? moveY : 0;
		moveZ = !float.IsNaN ( moveZ ) ? moveZ : 0;
		transform.localScale = new Vector3 ( originalSize.x + moveX , originalSize.y + moveY , originalSize.z + moveZ );
	}

	private void OnDestroy ()
	{
		transform.localScale = originalSize;
	}
}
