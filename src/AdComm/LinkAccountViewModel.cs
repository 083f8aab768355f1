/*
 * Wraps the Google Play account extension for linking, unlinking and switching accounts.
 * PostConstruct looks the extension up. When it is not registered, Enabled is false, no
 * subscription is made and MonitoredExtension stays null, which the action methods call into.
 * Otherwise CurrentlyLinked follows whether the active extension is the monitored one.
 */
using System;
using Adic;
using AdComm.Command;
using PlayFab;
using Platforms;
using UniRx;

namespace AdComm {
	public class LinkAccountViewModel : IDisposable {
		public bool Enabled;

		[Inject] private PlatformAccount account;
		
		[Inject]
		private ICommandDispatcher dispatcher;

		public ReactiveProperty<bool> CurrentlyLinked = new ReactiveProperty<bool>();
		
	    private CompositeDisposable disposables = new CompositeDisposable();
		
		public IPlatformAccountExtension MonitoredExtension { get; private set; }

        [Inject]
        private void PostConstruct () {
			DetermineExtension();
			if (MonitoredExtension == null) {
				Enabled = false;
				return;
			}
			
			Enabled = true;
				
			account.OnActiveExtensionChanged
					.Subscribe(OnActiveExtensionChanged)
					.AddTo(disposables);
		}

		public void Dispose() {
			disposables.Dispose();
		}
		
		public void LinkAccount(bool force, Action onSuccess, Action<bool> onError) {
			// The PlayFab error is reduced to one flag through OnLinkError before reaching the
			// caller.
			MonitoredExtension.LinkAccount(force, onSuccess, error => OnLinkError(error, onError));
		}
		
		public void UnlinkAccount(Action onSuccess, Action onError) {
			// The error detail is discarded and only the failure is reported.
			MonitoredExtension.UnlinkAccount(onSuccess, _ => onError());
		}

		public void SwitchAccount() {
			dispatcher.Dispatch<SwitchPlatformAccountCommand>(MonitoredExtension);
		}
		
		private void OnActiveExtensionChanged(IPlatformAccountExtension extension) {
			// Updated only when the active extension changes, so it stays false until the first
			// change arrives.
			CurrentlyLinked.Value = account.Active == MonitoredExtension;
		}

		private void OnLinkError(PlayFabError error, Action<bool> onError) {
			// True for the four codes that mean the identity or device is already claimed or
			// linked; false for every other error.
			if (error.Error == PlayFabErrorCode.LinkedDeviceAlreadyClaimed || error.Error == PlayFabErrorCode.LinkedIdentifierAlreadyClaimed || error.Error == PlayFabErrorCode.LinkedAccountAlreadyClaimed || error.Error == PlayFabErrorCode.DeviceAlreadyLinked) {
				onError(true);
			} else {
				onError(false);
			}
		}

		private void DetermineExtension() {
			// GetExtension throws when the extension is not registered; that leaves it null here.
			try { MonitoredExtension = account.GetExtension<GooglePlayPlatformAccount>(); }
			catch (PlatformAccount.UnknownPlatformAccountException) { MonitoredExtension = null; }
		}
	}
}
