/*
 * Shows and cycles the buy-quantity modifier. Awake gives the injected view model three fixed
 * modifiers, and Start links the current modifier and the button click so that each change updates
 * the label and plays a sound.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using TMPro;
using System;
using Adic;

namespace AdComm {
	[RequireComponent(typeof(Button))]
	public class BuyModifierView : MonoBehaviour {
		public AudioSource Aud_SFXSource;
		public Button Btn_NextModifier;
		public TextMeshProUGUI Txt_Value;
		[NonSerialized] [Inject] public BuyModifierViewModel ViewModel;

		void Awake() {
			this.Inject();

			ViewModel.WireData(new BuyModifier[] {
				new BuyModifier() {Hard = true, Qty = 1},
				new BuyModifier() {Hard = false, Qty = 0.1f},
				new BuyModifier() {Hard = false, Qty = 0.25f},
			});
		}

		void Start() {
			ViewModel.CurrentModifier.Subscribe(OnModifierChanged);
			Btn_NextModifier.OnClickAsObservable().Subscribe(_ => ViewModel.NextModifier()).AddTo(gameObject);
		}

		void OnDestroy() {
			if(null != ViewModel) {
				ViewModel.Dispose();
			}
		}

		void OnModifierChanged(BuyModifier modifier) {
			// Hard modifiers read as a multiplier such as x1, and the others as a percentage, so
			// Qty 0.25 shows 25%.
			Txt_Value.text = !modifier.Hard ? string.Format("{0}%", modifier.Qty * 100) : string.Format("<size=-8>x</size>{0}", modifier.Qty);
			Aud_SFXSource.Play();
		}
	}
}
