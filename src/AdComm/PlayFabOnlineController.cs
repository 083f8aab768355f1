/*
 * Watches for a lost PlayFab session outside the editor. Ten seconds after a logout, if the client
 * is still not logged in, it stops the game clock and shows a popup with a Quit button.
 */
using System;
using Adic;
using UniRx;
using UnityEngine;
using Platforms;

namespace AdComm {
    public class PlayFabOnlineController : IDisposable {

        #region Services

        [Inject]
        public TimerService TimerService;

        [Inject]
        public PlatformAccount platformAccount;

        [Inject]
        private NavigationService navService;

        #endregion
        #region Variables
        private CompositeDisposable disposables = new CompositeDisposable();
        #endregion

        [Inject]
        private void PostConstruct() {
            if (Application.isEditor) {
                return;
            }

            // The check runs after the 10 s wait, so a login within that time shows nothing.
            disposables.Add(platformAccount.OnLogout.Delay(TimeSpan.FromSeconds(10)).Where(_ => !platformAccount.PlayFab.IsClientLoggedIn()).Subscribe(_ => OnConnectionLost()));
        }

        public void Dispose() {
            disposables.Dispose();
        }
        #region Close Game

        private void OnConnectionLost(){
            TimerService.StopClock();
            navService.CreateModal("Prefabs/Modals/PopupModal", "Connection Lost", "You need to be online in order to play!  Please try again later", "Quit", (Action) Application.Quit, true, false);
        }
        #endregion
    }
}
