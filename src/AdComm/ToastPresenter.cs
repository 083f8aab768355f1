/*
 * Spawns a toast under this transform whenever an injected toast view model becomes ready. A click
 * on that toast opens a modal built from the CTA prefab with the same view model, then destroys
 * the toast.
 */
using Adic;
using UnityEngine;
using UniRx;
using System;
using DG.Tweening;

namespace AdComm {
	public class ToastPresenter : MonoBehaviour {
		public AudioSource SFXSource;
		public AudioClip EarnedSFX;
		public AudioClip ClaimedSFX;
		public GameObject ToastPrefab;
		public GameObject ToastCtaPrefab;
		[Inject] private ToastViewModel[] viewModels;
		[Inject] private NavigationService navService;
		private void Start() {
			this.Inject();

			foreach (var _model in viewModels) {
				// The per-iteration copy binds each subscription's lambda to its own model.
				var model = _model;
				model.Init();
				model.IsReady.Where(x => x == true).Subscribe(_ => CreateToast(model)).AddTo(gameObject);
			}
		}

		private void CreateToast(ToastViewModel viewModel) {
			var go = Instantiate(ToastPrefab, Vector3.zero, Quaternion.identity, transform);
			if (null != go) {
				var toastView = go.GetComponent<ToastView>();
				if (null != toastView) {
					toastView.WireView(viewModel, () => { OnToastClicked(go, viewModel); });
				}
			}
		}

		private void OnToastClicked(GameObject view, ToastViewModel viewModel) {
			navService.CreateModal(ToastCtaPrefab, viewModel);
			Destroy(view);
		}
	}
}
