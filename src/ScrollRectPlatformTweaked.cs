/*
 * ScrollRect that tunes its behaviour per platform. Inertia is on only on mobile. Scroll-wheel
 * sensitivity is 25 on Windows player and editor and 1 elsewhere. Content can be dragged only on
 * mobile platforms.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ScrollRectPlatformTweaked : ScrollRect
{

    // -- Serializable Events -------------------------------------------------

    [System.Serializable]
    public class OnDeltaEvent: UnityEvent<Vector2> {}


    // -- Variables -----------------------------------------------------------

    bool inertiaStandalone = false;
    float sensitivityWindows = 25f;
    float sensitivityNonWindows = 1f;
    bool inertiaMobile = true;

    

    // -- Scroll Rect Interface -----------------------------------------------

    protected override void Awake ()
    {
        // The fields are set before base.Awake, so the base class starts with these values.
        if (Application.isMobilePlatform)
        {
            inertia = inertiaMobile;
        }
        else
        {
            inertia = inertiaStandalone;
        }

        if (Application.platform == RuntimePlatform.WindowsPlayer ||
        Application.platform == RuntimePlatform.WindowsEditor)
        {
            scrollSensitivity = sensitivityWindows;
        }
        else
        {
            scrollSensitivity = sensitivityNonWindows;

        }
        
        base.Awake();

    }

    /// <summary>
    /// On non-mobile platforms drag callbacks are swallowed, so pointer drags never move the
    /// content. Begin, drag and end are gated alike, so the base never sees part of a drag.
    /// </summary>
    public override void OnBeginDrag(PointerEventData eventData)
    {
            if(Application.isMobilePlatform)
                base.OnBeginDrag(eventData);
    }

    public override void OnDrag(PointerEventData eventData)
    {
            if(Application.isMobilePlatform)
                base.OnDrag(eventData);
    }

    public override void OnEndDrag(PointerEventData eventData)
    {
            if(Application.isMobilePlatform)
                base.OnEndDrag(eventData);
    }

}
