/*
 * Widens the comrade and science topbar items to share the full width while the store item is
 * hidden. If the store is active at Start, the component removes itself without changes. Otherwise
 * it saves each item's horizontal anchors, expands them, and polls each frame. When the store
 * appears, it restores the saved anchors and removes itself.
 */
using UnityEngine;

public class TopbarPresenter : MonoBehaviour {

    //inspector
    public RectTransform Go_Comrade;
    public RectTransform Go_Science;
    public GameObject Go_Store;

    //private
    private Vector2 comradeAnchor;
    private Vector2 scienceAnchor;

    private void Start() {
        if (Go_Store.activeSelf) {
            Destroy(this);
            return;
        }

        // Only the horizontal anchors are saved as (min.x, max.x); vertical anchors are forced to
        // 1 on both expand and restore.
        comradeAnchor = new Vector2(Go_Comrade.anchorMin.x, Go_Comrade.anchorMax.x);
        scienceAnchor = new Vector2(Go_Science.anchorMin.x, Go_Science.anchorMax.x);

        ExpandRects();
    }

    private void Update() {
        if (Go_Store.activeSelf) {
            RestoreRects();
        }
    }

    private void ExpandRects() {
        Go_Comrade.anchorMin = new Vector2(0, 1);
        Go_Comrade.anchorMax = new Vector2(0.49f, 1);

        // Science starts at 0.485, before comrade ends at 0.49, so the two items overlap slightly.
        Go_Science.anchorMin = new Vector2(0.485f, 1);
        Go_Science.anchorMax = new Vector2(1, 1);
    }

    private void RestoreRects() {
        Go_Comrade.anchorMin = new Vector2(comradeAnchor.x, 1);
        Go_Comrade.anchorMax = new Vector2(comradeAnchor.y, 1);

        Go_Science.anchorMin = new Vector2(scienceAnchor.x, 1);
        Go_Science.anchorMax = new Vector2(scienceAnchor.y, 1);

        Destroy(this);
    }
}
