/*
 * Tracks unlocked but unclaimed missions from broker events and turns them into toast state. Each
 * unlock adds an item, each claim removes the matching one, and a prestige empties the list. Every
 * count change rebuilds the localized header and button copy and sets IsReady to whether any items
 * remain.
 */
using UnityEngine;
using UniRx;
using Adic;
using System.Linq;

namespace AdComm {
	public class UnlockToastViewModel : ToastViewModel {
		public override string StandardButtonKey { get { return "Standard Green Button"; } }
		public override string CircleButtonKey { get { return "Circle Green Button"; } }
		const string defaultHeaderId = "UnlockToastHeader";
		const string defaultPluralHeaderId = "UnlockToastHeaderPlural";

		[Inject] private UnlockService unlockService;
		[Inject] private IconService iconService;


		public override void Init() {
			// add toasty for new unlocked missions
			MessageBroker.Default.Receive<UnlockService.UnlockEvent>()
				.Select(evt => evt.Unlock)
				.Where(u => u.State == AwardState.Unlocked)
				.Subscribe(OnUnlockUnlocked)
				.AddTo(disposables);
			// remove toasty for claimed missions
			MessageBroker.Default.Receive<UnlockService.ClaimEvent>()
				.Select(evt => evt.Unlock)
				.Subscribe(OnUnlockClaimed)
				.AddTo(disposables);

			// Destroy toast on Prestige since we can't reasonably deal with edge cases when we switch save slots.
			MessageBroker.Default.Receive<PrestigeEvent>().Subscribe(_ => Items.Clear()).AddTo(disposables);

			// ObserveCountChanged(false) skips the current count, so IsReady changes only after
			// the list itself changes.
			Items.ObserveCountChanged(false).Subscribe(x => {
				UpdateView();
				IsReady.Value = x > 0;
				}).AddTo(disposables);

			Icon.Value = iconService.SmallIcon("lock");
		}

		private void OnUnlockUnlocked(UnlockModel unlock) {
			// Body comes from the first unlock condition, so the unlock needs at least one.
			Items.Add(new ToastItemData() {
				Header = unlock.Name,
				Body = unlock.UnlockConditions[0].Description,
				Value = string.Format("<color={0}> +{1}/Sec</color>", AdCommColors.GreenTextHex, unlock.Reward.Value.ToString()),
				Icon = iconService.SmallIcon(unlock.Reward.RewardId)
			});
		}

		private void OnUnlockClaimed(UnlockModel unlock) {
			// Items are matched by name through Header; when nothing matches, a default-valued
			// item is passed to Remove.
			Items.Remove(Items.FirstOrDefault(x => x.Header == unlock.Name));
		}

		protected override void UpdateView() {
			string headerFormat = LocalizationService.Instance.TranslateToken(Items.Count <= 1 ? defaultHeaderId : defaultPluralHeaderId);
			// The plural format takes the count as its placeholder, so 3 items fill it with 3,
			// while zero or one uses the singular token as it is.
			Header.Value = Items.Count <= 1 ? headerFormat : string.Format(headerFormat, Items.Count);
			string buttonCopy = Items.Count <= 1 ? "Claim Mission" : "Claim All";
			ButtonCopy.Value = LocalizationService.Instance.TranslateToken(buttonCopy);
		}

		public override void OnCtaActionClicked() {
			unlockService.ClaimAllUnlocks();
		}
	}
}
