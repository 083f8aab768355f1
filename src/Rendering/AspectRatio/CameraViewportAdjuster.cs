/*
 * Picks the camera viewport from the screen shape, both in play and in the editor. It recomputes
 * only when the screen size changes; the fields start at 0, so the first frame always applies.
 * Screens wider than the configured ratio get originalViewport, and equal or taller ones get
 * modifiedViewport.
 */
using UnityEngine;

namespace Rendering.AspectRatio {
    [RequireComponent(typeof(Camera))]
    [ExecuteInEditMode]
    public class CameraViewportAdjuster : MonoBehaviour {
        [SerializeField]
        private Vector2 aspectRatioWidthToHeight = new Vector2(9, 19.5f);
        [SerializeField]
        private Rect originalViewport = new Rect(0, 0, 1, 1);
        [SerializeField]
        private Rect modifiedViewport = new Rect(0, .025f, 1, .93f);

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

            // The ratios are compared as whole hundredths: 9/19.5 gives 46. 1080x1920 gives 56,
            // which is wider, so original. 1080x2340 gives 46, which is not greater, so modified.
            var defaultRatio = (int) (aspectRatioWidthToHeight.x / aspectRatioWidthToHeight.y * 100);
            var currentRatio = (int) (screenWidth / screenHeight * 100);

            var camera = GetComponent<Camera>();
            camera.rect = currentRatio > defaultRatio ? originalViewport : modifiedViewport;
        }
    }
}
