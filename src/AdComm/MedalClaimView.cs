/*
 * Shows a claim-all button with the number of unlocked but unclaimed medals. It recounts on medal
 * unlock and claim events and whenever the unlocked count changes, and the button asks the medal
 * service to claim all medals.
 */
using System;
using UniRx;
using Adic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

namespace AdComm
{
	public class MedalClaimView : MonoBehaviour
    {
        [Inject]
        private MedalService medalService;

        [Inject]
        private GameModel model;

        public TextMeshProUGUI Txt_NumUnlocks;
        public Button Btn_ClaimAll;

		private void Start()
        {
            this.Inject();

            MessageBroker.Default.Receive<MedalService.UnlockEvent>()
                .Subscribe(_ => UpdateView())
                .AddTo(this.gameObject);

            MessageBroker.Default.Receive<MedalService.ClaimEvent>()
                .Subscribe(_ => UpdateView())
                .AddTo(this.gameObject);

            medalService.UnlockedCount.Subscribe(_ => UpdateView()).AddTo(this);

            Btn_ClaimAll.OnClickAsObservable().Subscribe(__ => OnClaimAll()).AddTo(gameObject);
		}
        private void UpdateView()
        {
            var count = model.Medals.Count(x => x.State == AwardState.Unlocked);
            // With nothing to claim the whole view hides itself; the subscriptions remain, so a
            // later recount can show it again.
            this.gameObject.SetActive(count > 0);
            Txt_NumUnlocks.text = count.ToString();
        }

        private void OnClaimAll()
        {
            medalService.ClaimAllMedals(null, null, null);
        }
    }
}
