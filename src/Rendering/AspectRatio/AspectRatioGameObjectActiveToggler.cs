/*
 * Leaves this object active only if the screen's width-to-height ratio is within 0.001 of the
 * configured one (9:19.5 by default), checked once in Awake.
 */
using UnityEngine;

namespace Rendering.AspectRatio {
    public class AspectRatioGameObjectActiveToggler : MonoBehaviour {

        [SerializeField]
        private Vector2 disableWhenAspectRatioIsNot = new Vector2(9, 19.5f);

        private void Awake() {
            var wantedAspectRatio = disableWhenAspectRatioIsNot.x / disableWhenAspectRatioIsNot.y;
            var currentAspectRatio = (float) Screen.width / Screen.height;

            gameObject.SetActive(Mathf.Abs(wantedAspectRatio - currentAspectRatio) < 0.001f);
        }
    }
}
