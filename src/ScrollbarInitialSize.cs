/*
 * Sets the Scrollbar size to InitialSize in every LateUpdate, overriding size changes made by
 * other code.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent (typeof (Scrollbar))]
public class ScrollbarInitialSize : MonoBehaviour
{
	private Scrollbar scrollbar;
	public float InitialSize = 1f;
	
	private void Start()
	{
		scrollbar = GetComponent<Scrollbar> ();
	}

	private void LateUpdate ()
	{
		scrollbar.size = InitialSize;
	}
}
