/*
 * In the editor, deactivates its own GameObject when enabled. In builds, it only switches itself
 * off.
 */
using UnityEngine;

public class DisableInEditor : MonoBehaviour
{
    private void OnEnable()
    {
        if (Application.isEditor)
        {
            gameObject.SetActive(false);
        }

        // Disabling itself means this check runs again only if the component is re-enabled.
        this.enabled = false;
    }
}
