/*
 * Binds one toast instance to a view model: its button theme, icon, item-count badge, tutorial
 * target id and lifetime. Every subscription goes into one disposable group, which is cleared on
 * rewiring and disposed in OnDestroy. The toast destroys itself when the model stops being ready
 * or a prestige happens.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using UniRx;
using System.Collections;
using TMPro;
using AdComm.Extension.Fungus;

namespace AdComm {
	public class ToastView : MonoBehaviour {
		public Animator ToastAnimator;
		public Animator BtnAnimator;
		public HHButton Btn_OnClick;
		public Image Img_Icon;
		public GameObject Go_Count;
		public TextMeshProUGUI Txt_Count;

		private ToastViewModel viewModel;
		public void WireView(ToastViewModel vm, Action onClick) {
			disposables.Clear();

			viewModel = vm;
			// The badge stays hidden until the count observer below runs.
			// ObserveCountChanged(true) emits the current count at once, and the badge shows only
			// for two or more items.
			Go_Count.SetActive(false);

			Btn_OnClick.ApplyButtonEffect(UnityEngine.Resources.Load<HHButtonTheme>("Themes/" + viewModel.CircleButtonKey));
			Btn_OnClick.OnClickAsObservable().Subscribe(_ => OnToastClicked(onClick)).AddTo(disposables);
			viewModel.Icon.Subscribe(img => { Img_Icon.sprite = img; }).AddTo(disposables);
			viewModel.Items.ObserveCountChanged(true).Subscribe(x => {
				Txt_Count.text = x.ToString();
				Go_Count.SetActive(x > 1);
			}).AddTo(disposables);
			// setup tutorial targeting
			if (viewModel is UnlockToastViewModel) {
				// The id the tutorial uses to find this button depends on the view model's
				// concrete type; unregistering first lets the target register again under the new
				// id.
				var target = Btn_OnClick.GetComponent<TutorialTarget>();
				if (null != target) {
					target.Unregister();
					target.Id = string.Format("Unlock Toast");
					target.Register();
				}
			} else if (viewModel is CapsuleToastViewModel) {
				var target = Btn_OnClick.GetComponent<TutorialTarget>();
				if (null != target) {
					target.Unregister();
					target.Id = string.Format("Capsule Toast");
					target.Register();
				}
			} else if (viewModel is GeneratorToastViewModel) {
				var target = Btn_OnClick.GetComponent<TutorialTarget>();
				if (null != target) {
					target.Unregister();
					target.Id = string.Format("Generator Toast");
					target.Register();
				}
			} else if (viewModel is MedalToastViewModel) {
				var target = Btn_OnClick.GetComponent<TutorialTarget>();
				if (null != target) {
					target.Unregister();
					target.Id = string.Format("Medal Toast");
					target.Register();
				}
			}
			// Take(1) ends this watch after the first false value, which destroys the toast.
			viewModel.IsReady.Where(x => x == false).Take(1).Subscribe(_ => Destroy(gameObject)).AddTo(disposables);

			gameObject.SetActive(true);

			// destroy toast on Prestige since we can't reasonably deal when we switch save slots.
			MessageBroker.Default.Receive<PrestigeEvent>().Subscribe(_ => Destroy(gameObject)).AddTo(disposables);
		}

		CompositeDisposable disposables = new CompositeDisposable();
		private void Start() {
			StartCoroutine(Pulse());
		}
		void OnDestroy() {
			disposables.Dispose();
		}

		void OnToastClicked(Action onClick) {
			if(null != onClick) {
				onClick();
			}
		}
		/// <summary>
		/// The timer starts at 0, so the first pulse fires one frame after Start and then every 5
		/// seconds while the object is active.
		/// </summary>
		IEnumerator Pulse() {
			float timer = 0;

			while(gameObject.activeSelf) {
				yield return null;
				if ((timer -= Time.deltaTime) <= 0) {
					timer = 5f;
					BtnAnimator.SetTrigger("Pulse");
				}
			}
		}
	}
}
