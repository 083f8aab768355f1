/*
 * Shows the assigned Image only while the Toggle on the same GameObject is on.
 */
using UnityEngine;
using UnityEngine.UI;

namespace AdComm
{
    public class ImageToggle : MonoBehaviour 
    {
        [SerializeField]
        private Image toggleImage;
        private Toggle toggle;

    
        // Use this for initialization
        void Awake () 
        {
            toggle = GetComponent<Toggle>();
            // The state is applied once before subscribing because the listener only fires on
            // later changes. Without this call, the image would not match the toggle's starting
            // value.
            OnValueChanged(toggle.isOn);
            toggle.onValueChanged.AddListener(OnValueChanged);
        }

        void OnDestroy()
        {
            // Removes the listener added in Awake so the toggle no longer calls into this
            // destroyed component.
            toggle.onValueChanged.RemoveListener (OnValueChanged);
        }

        void OnValueChanged(bool isOn)
        {
            toggleImage.enabled = isOn;
        }
    }
}
