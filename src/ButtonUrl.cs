using UnityEngine;
using UnityEngine.UI;
using UniRx;
using UniRx.Triggers;

/// <summary>
/// Opens the configured link on click; the subscription ends with this component.
/// </summary>
[RequireComponent(typeof(Button))]
public class ButtonUrl : MonoBehaviour {
	public string url = string.Empty;
    
	public void Awake() {
		// With an empty url the click is not wired at all, only warned about.
		if (!string.IsNullOrEmpty(url)) {
			GetComponent<Button>().onClick.AsObservable().Subscribe(_ => {
				Application.OpenURL(url);
			}).AddTo(this);
		} else {
			Debug.LogWarningFormat("Warning: ButtonUrl [{0}] has an empty url field!", this.name);
		}
	}
}
