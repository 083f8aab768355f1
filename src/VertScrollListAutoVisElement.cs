using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Events;

/// <summary>
/// Place this on an element of a scroll list to show its content only while it overlaps the viewport
/// </summary>
[RequireComponent( typeof( RectTransform ) )]
public class VertScrollListAutoVisElement : MonoBehaviour
{
    private const float ELEM_VISIBILITY_UPDATE_FREQ_SEC = 0.0333f; //at most once every two frames at 60 fps

    [ SerializeField ] private UnityEngine.GameObject contentVisibilityContainer;
    [ SerializeField ] private float visRegionPaddingTop = 40;
    [ SerializeField ] private float visRegionPaddingLeft;
    [ SerializeField ] private float visRegionPaddingRight;
    [ SerializeField ] private float visRegionPaddingBottom;

    private RectTransform rectTrans;
    private ScrollRect scrollRect;
    private RectTransform viewPortRectTransform;
    /// <summary>
    /// MinValue lets the first unforced check pass the throttle.
    /// </summary>
    private float lastVisibilityUpdateTime = float.MinValue;
    private bool forceRedraw = false;

    private Vector3[] fourCornersArray = new Vector3[ 4 ];
    private Vector3[] viewPortFourCorners = new Vector3[ 4 ];

    private void Awake()
    {
        rectTrans = GetComponent<RectTransform>();
        scrollRect = GetComponentInParent<ScrollRect>();
        // Needs a ScrollRect on a parent. The ScrollRect's own RectTransform is used as the
        // visible region.
        viewPortRectTransform = scrollRect.GetComponent<RectTransform>();
    }

    private void OnEnable()
    {
        // Without a container, no listener is added and visibility is never updated.
        if (contentVisibilityContainer != null)
        {
            scrollRect.onValueChanged.AddListener( OnScrollRectPositionChanged );
            ForceRedraw();
        }

    }
    
    public void ForceRedraw()
    {
        // Starting a coroutine on an inactive object fails in Unity. This checks activeSelf only,
        // not activeInHierarchy.
        if( !gameObject.activeSelf )
            return;

        StartCoroutine( ForceRedrawOnNextFrame() );
    }

    /// <summary>
    /// The element is measured one frame later, and the forced flag lets this check bypass the
    /// throttle once.
    /// </summary>
    IEnumerator ForceRedrawOnNextFrame()
    {
        yield return null;
        forceRedraw = true;
        OnScrollRectPositionChanged(Vector2.zero);
    }

    private void OnDisable()
    {
        scrollRect.onValueChanged.RemoveListener( OnScrollRectPositionChanged );
    }

    void OnScrollRectPositionChanged( Vector2 position )
    {
        float timeCur = Time.unscaledTime;

        if( !forceRedraw )
        {
            // Scroll events are throttled to one check per 0.0333 s of unscaled time. Events
            // inside that window are dropped.
            if( timeCur - lastVisibilityUpdateTime < ELEM_VISIBILITY_UPDATE_FREQ_SEC )
            {
                return;
            }
        }
        else
        {
            forceRedraw = false;
        }

        lastVisibilityUpdateTime = timeCur;

        rectTrans.GetWorldCorners( fourCornersArray );
        viewPortRectTransform.GetWorldCorners( viewPortFourCorners );

        // Visible when the bottom or top edge lies within the viewport's vertical span, or the
        // element spans the whole viewport. Only y is compared. Example: with a viewport spanning
        // y 0..500, an element spanning 450..550 shows, because its bottom edge at 450 is inside.
        if( ( fourCornersArray[0].y >= viewPortFourCorners[0].y && fourCornersArray[0].y <= viewPortFourCorners[1].y )
            ||
            ( fourCornersArray[1].y >= viewPortFourCorners[0].y && fourCornersArray[1].y <= viewPortFourCorners[1].y )
            ||
            ( fourCornersArray[0].y < viewPortFourCorners[0].y && fourCornersArray[1].y > viewPortFourCorners[1].y ) )
        {
            contentVisibilityContainer.SetActive( true );
        }
        else
        {
            contentVisibilityContainer.SetActive( false );
        }
    }

}
