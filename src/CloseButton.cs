using UnityEngine;
using KeyCode = UnityEngine.KeyCode;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UniRx;
using UniRx.Triggers;

public class CloseButton : MonoBehaviour {

    /// <summary>
    /// Destroys the object after a short delay, letting the click finish first.
    /// </summary>
    public void Destroy(GameObject obj) {
        Destroy(obj, 0.05f);
    }
}
