/*
 * Sets the CanvasScaler's width/height match from the screen shape, both in play and in the
 * editor, recomputing only when the screen size changes. Screens wider than the configured ratio
 * use originalMatch (1, full height, by default). Equal or taller screens use modifiedMatch.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Rendering.AspectRatio {
    [RequireComponent(typeof(CanvasScaler))]
    [ExecuteInEditMode]
    public class CanvasScalerMatchAdjuster : MonoBehaviour {
        [Range(0, 1)] [SerializeField]
        private float modifiedMatch;
        [SerializeField]
        private Vector2 aspectRatioWidthToHeight = new Vector2(9, 19.5f);
        [Range(0, 1)] [SerializeField]
        private float originalMatch = 1;

        private float lastScreenWidth;
        private float lastScreenHeight;

        private void Update() {
            var screenWidth = (float)Screen.width;
            var screenHeight = (float)Screen.height;

            if (lastScreenWidth == screenWidth && lastScreenHeight == screenHeight) {
                return;
            }

            lastScreenWidth = screenWidth;
            lastScreenHeight = screenHeight;

            // Truncated to hundredths: 9:19.5 gives 46, and a 1080x2400 screen gives 45, which is
            // not greater, so modifiedMatch applies.
            var defaultRatio = (int) (aspectRatioWidthToHeight.x / aspectRatioWidthToHeight.y * 100);
            var currentRatio = (int) (screenWidth / screenHeight * 100);

            var canvasScaler = GetComponent<CanvasScaler>();
            canvasScaler.matchWidthOrHeight = currentRatio > defaultRatio ? originalMatch : modifiedMatch;
        }
    }
}
