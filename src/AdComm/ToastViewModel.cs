/*
 * Holds base toast state that views observe: header, button copy, readiness flag, icon and item
 * list, plus button theme keys that subclasses must supply. Subclasses set up subscriptions in
 * Init and add them to disposables, which Dispose clears.
 */
using System;
using UnityEngine;
using UniRx;

namespace AdComm {
	public abstract class ToastViewModel : IDisposable {
		public abstract string StandardButtonKey { get; }
		public abstract string CircleButtonKey { get; }

		public readonly ReactiveProperty<string> Header = new ReactiveProperty<string>();
		public readonly ReactiveProperty<string> ButtonCopy = new ReactiveProperty<string>();
		/// <summary>
		/// Starts false, so a toast is created only after a subclass marks it ready.
		/// </summary>
		public readonly ReactiveProperty<bool> IsReady = new ReactiveProperty<bool>(false);
		public readonly ReactiveProperty<Sprite> Icon = new ReactiveProperty<Sprite>();
		public readonly ReactiveCollection<ToastItemData> Items = new ReactiveCollection<ToastItemData>();
		protected CompositeDisposable disposables = new CompositeDisposable();

		public struct ToastItemData {
			public string Header;
			public string Body;
			public string Value;
			public Sprite Icon;
			public string Generator;
		}

		public virtual void Init() {

		}

		public virtual void OnToastClicked() {
		}

		public virtual void OnCtaActionClicked() {
		}

		public virtual void Dispose() {
			disposables.Clear();
		}

		protected virtual void UpdateView() {
		}
	}
}
