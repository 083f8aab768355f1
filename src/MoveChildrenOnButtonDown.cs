/*
 * Shifts a button's children by Adjustment while it is pressed. Pressing an interactable button
 * shifts them. Leaving while pressed restores the positions saved in Start, re-entering shifts
 * them again, and releasing inside restores them. The two public flags carry the press and hover
 * state between these callbacks.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[RequireComponent (typeof (Button))]
public class MoveChildrenOnButtonDown : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler
{
	public Vector3 Adjustment;
	public bool pointerDown;
	public bool pointerInside;

	private Vector3[] localPosition;

	public void Start ()
	{
		// Rest positions are stored by child index. The child count must not grow after Start, or
		// the restore loops index past the array.
		localPosition = new Vector3[transform.childCount];
		for ( int i = 0 ; i < transform.childCount ; ++i )
		{
			localPosition[i] = transform.GetChild ( i ).localPosition;
		}
	}
	
	public void OnPointerDown ( PointerEventData data )
	{
		var button = GetComponent<Button> ();
		if ( !button.interactable )
			return;
		
		pointerDown = true;
		// Move Children
		for ( int i = 0 ; i < transform.childCount ; ++i )
		{
			transform.GetChild ( i ).localPosition += Adjustment;
		}
	}

	public void OnPointerUp ( PointerEventData data )
	{
		pointerDown = false;
		// Releasing outside needs no restore, because OnPointerExit already put the children back.
		if ( !pointerInside )
			return;

		for ( int i = 0 ; i < transform.childCount ; ++i )
		{
			transform.GetChild ( i ).localPosition = localPosition[i];
		}
	}

	public void OnPointerEnter ( PointerEventData eventData )
	{
		pointerInside = true;
		if ( !pointerDown )
			return;

		for ( int i = 0 ; i < transform.childCount ; ++i )
		{
			transform.GetChild ( i ).localPosition += Adjustment;
		}
	}

	public void OnPointerExit ( PointerEventData eventData )
	{
		pointerInside = false;
		if ( !pointerDown )
			return;
		
		for ( int i = 0 ; i < transform.childCount ; ++i )
		{
			transform.GetChild ( i ).localPosition = localPosition[i];
		}
	}
}
