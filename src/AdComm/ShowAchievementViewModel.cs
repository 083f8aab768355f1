/*
 * Tracks whether the Google Play account extension is the active platform account, and opens the
 * platform achievements UI. After injection, PostConstruct looks up that extension. Without it,
 * the model stays disabled and subscribes to nothing; with it, active-extension changes update
 * CurrentlyLinked.
 */
using UnityEngine;
using Adic;
using Platforms;
using System;
using UniRx;

namespace AdComm {
    public class ShowAchievementViewModel : IDisposable {

        public bool Enabled;
        public ReactiveProperty<bool> CurrentlyLinked = new ReactiveProperty<bool>(false);

        public IPlatformAccountExtension MonitoredExtension { get; private set; }

        [Inject] private PlatformAccount account;

        private CompositeDisposable disposables = new CompositeDisposable();

        [Inject]
        private void PostConstruct() {
            DetermineExtension();

            if(MonitoredExtension == null) {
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

        private void OnActiveExtensionChanged(IPlatformAccountExtension extension) {
            // The argument is ignored. Linkage is read from account.Active and compared by
            // reference with the monitored extension.
            CurrentlyLinked.Value = (account.Active == MonitoredExtension);
        }

        public void ShowAchievements() {
            Social.ShowAchievementsUI();
        }

        private void DetermineExtension() {
            MonitoredExtension = account.GetExtension<GooglePlayPlatformAccount>();
        }

    }
}
