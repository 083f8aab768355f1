/*
 * Shows a sticky section header. On a timer, it picks the last eligible sub-header whose top edge
 * is at or above this view's top edge and copies its text into targetText. When none qualifies, it
 * hides the view. The add, remove, sort and enable methods keep the header list and the
 * eligibility flags in step. Every listed header needs a flag before the timer reads it.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UniRx;

namespace StaticHeader
{
	[RequireComponent( typeof( RectTransform ) )]
	public class ListSectionHeaderView : MonoBehaviour
	{
		/// <summary>
		/// About 30 checks per second. The timer is disposed only in OnDestroy, so it keeps running
		/// after SetActive(false) and can show the view again.
		/// </summary>
		private const float UPDATE_FREQUENCY_SEC = 0.033f;

		[ SerializeField ] 
		private List<TextMeshProUGUI> subHeaders;

		[ SerializeField ] 
		private TextMeshProUGUI targetText;

		private Dictionary<TextMeshProUGUI, RectTransform> textMeshToRectTransform = new Dictionary<TextMeshProUGUI, RectTransform>();

		private TextMeshProUGUI currentHeaderText;
		private Vector3[] thisWorldCorners = new Vector3[4];
		private Vector3[] worldSpaceCorners = new Vector3[4];
		private RectTransform rectTrans;
		private System.IDisposable updateDisposable;
		/// <summary>
		/// A true value makes a header eligible. ResetSorting and AddSubHeader set it to true only
		/// for the first header.
		/// </summary>
		private Dictionary<TextMeshProUGUI, bool> deactivatedAbove = new Dictionary<TextMeshProUGUI, bool>();

		private void Awake()
		{
			rectTrans = GetComponent<RectTransform>();
			updateDisposable = UniRx.Observable.Interval( TimeSpan.FromSeconds( UPDATE_FREQUENCY_SEC ) )
				.Subscribe( OnUpdateInterval );

		}

		private void Start()
		{
			if( subHeaders.Count > 0 )
			{
				UpdateHeader( subHeaders[0] );
			}
		}

		private void OnDestroy()
		{
			updateDisposable.Dispose();
		}

		public void AddSubHeader( TextMeshProUGUI subHeader )
		{
			if( !subHeaders.Contains( subHeader ) )
			{
				subHeaders.Add( subHeader );
				deactivatedAbove.Add( subHeader, subHeaders.Count == 1 );
			}
		}

		public void ResetSorting()
		{
			deactivatedAbove.Clear();
			if( subHeaders.Count == 0 )
				return;

			for( int i = 0 ; i < subHeaders.Count ; ++i )
			{
				deactivatedAbove.Add( subHeaders[i], i == 0 );
			}
		}
		
		public void RemoveSubHeader( TextMeshProUGUI subHeader )
		{
			textMeshToRectTransform.Remove( subHeader );
			subHeaders.Remove( subHeader );
			deactivatedAbove.Remove( subHeader );
		}

		public void SetSubHeaderEnabled( TextMeshProUGUI subHeader, bool deactivatedAboveList )
		{
			deactivatedAbove[subHeader] = deactivatedAboveList;
		}
		
		private void OnUpdateInterval( long time )
		{
			if( subHeaders.Count == 0 ){ return; }

			rectTrans.GetWorldCorners( thisWorldCorners );
			// Corner 1 is the top-left corner. Example: flags A true, B true, C false, with tops
			// at 600, 400 and 300 and this view's top at 500. C is skipped, B fails, and A is
			// shown.
			for( int iHeader = subHeaders.Count - 1 ; iHeader >= 0 ; --iHeader )
			{
				if( !deactivatedAbove[subHeaders[iHeader]] )
					continue;
				
				RectTransform otherRect = GetRectTransForText( subHeaders[iHeader] );
				otherRect.GetWorldCorners( worldSpaceCorners );
				if( worldSpaceCorners[1].y >= thisWorldCorners[1].y )
				{
					UpdateHeader( subHeaders[iHeader] );
					return;
				}
			}
			
			gameObject.SetActive( false );
			currentHeaderText = null;
		}

		private void UpdateHeader( TextMeshProUGUI newHeaderTMPro )
		{
			// Because the current header is skipped, text is copied only when the header changes.
			if( newHeaderTMPro == null || newHeaderTMPro == currentHeaderText ){ return; }

			currentHeaderText = newHeaderTMPro;
			gameObject.SetActive( true );
			targetText.text = currentHeaderText.text;
		}

		private RectTransform GetRectTransForText( TextMeshProUGUI textMesh )
		{
			RectTransform rect = null;
			if( textMeshToRectTransform.TryGetValue( textMesh, out rect ) )
			{
				return rect;
			}

			rect = textMesh.GetComponent<RectTransform>();
			textMeshToRectTransform.Add( textMesh, rect );
			return rect;
		}
	}
}
