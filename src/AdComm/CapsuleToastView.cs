/*
 * Fills a capsule toast's header and copy from the crate count and keeps a callback to run when
 * the outro reports it is done. WireView clears earlier click subscriptions first, so it can be
 * called again on the same view.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using TMPro;
using UniRx;
using AdComm.Extension.Fungus;

namespace AdComm {
	public class CapsuleToastView : MonoBehaviour {
		public Animator ToastAnimator;
		public Button Btn_Claim;
		public TextMeshProUGUI Txt_Header;
		public TextMeshProUGUI Txt_Copy;
		public bool IsActive = false;

		private Action onOutroFinishedCB;

		public string Header = "New Caspule";
		public string PluralHeader = "{0} New Capsules";
		public string ClaimText = "{0} capsule{1} unlocked";

		CompositeDisposable disposable = new CompositeDisposable();

		public void WireView(List<Crate> crates, Action onOutroFinishedCB) {
			disposable.Clear();
			this.onOutroFinishedCB = onOutroFinishedCB;


			Btn_Claim.OnClickAsObservable().Subscribe(_ => OnClaimClicked()).AddTo(disposable);
			// Zero or one crate shows the singular header, while three crates put 3 into
			// PluralHeader's placeholder.
			Txt_Header.text = crates.Count <= 1 ? Header : string.Format(PluralHeader, crates.Count);
			// The count fills the first placeholder and the plural suffix "s" the second; the suffix
			// is empty when there is exactly one crate.
			Txt_Copy.text = string.Format(ClaimText, crates.Count, crates.Count != 1 ? "s" : string.Empty);
		}

		/// <summary>
		/// IsActive is cleared before the callback runs, so the callback sees the toast as
		/// inactive.
		/// </summary>
		public void OnFinishedOutro() {
			IsActive = false;
			if (null != onOutroFinishedCB) {
				onOutroFinishedCB();
			}
		}

		void OnClaimClicked() {
		}
	}
}
