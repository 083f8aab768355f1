/*
 * Lists medals that have been unlocked but not yet claimed as toast items and removes an item when
 * a claim event arrives for its medal. A prestige event clears the list. Each change in the item
 * count rewrites the header and button text for one item or many, then sets readiness. The
 * call-to-action claims every medal through the medal service, whose claim events then empty the
 * list.
 */
using System.Collections.Generic;
using System.Linq;
using Adic;
using UniRx;

namespace AdComm
{
	public class MedalToastViewModel : ToastViewModel
	{
		private const string defaultHeaderId = "MedalToastHeader";
		private const string defaultPluralHeaderId = "MedalToastHeaderPlural";

		[Inject]
		private MedalService medalService;

		[Inject]
		private List<MedalRewardModel> medalRewardModels;

		[Inject]
		private IconService iconService;

		public override string StandardButtonKey { get { return "Standard Blue Button"; } }
		public override string CircleButtonKey { get { return "Circle Blue Button"; } }

		public MedalToastViewModel()
		{
		}

		public override void Init()
		{
			MessageBroker.Default.Receive<MedalService.UnlockEvent>()
				.Select(evt => evt.Medal)
				.Where(m => m.State == AwardState.Unlocked)
				.Subscribe(OnMedalUnlocked)
				.AddTo(disposables);

			MessageBroker.Default.Receive<MedalService.ClaimEvent>()
				.Select(evt => evt.Medal)
				.Subscribe(OnMedalClaimed)
				.AddTo(disposables);

			MessageBroker.Default.Receive<PrestigeEvent>()
				.Subscribe(_ => { Items.Clear(); })
				.AddTo(disposables);

			Items.ObserveCountChanged()
				.Subscribe(x =>
				{
					// The text is refreshed before readiness changes, so it is already current
					// when the toast turns ready.
					UpdateView();
					IsReady.Value = (x > 0);
				})
				.AddTo(disposables);

			Icon.Value = iconService.SmallIcon("medals");
		}

		private void OnMedalUnlocked(MedalModel medal)
		{
			// The reward shown is the entry at the current claimed count, the reward for the next
			// claim: with 2 medals claimed, entry 2 is shown. Each item in the list shows the same
			// entry.
			Items.Add(new ToastItemData
			{
				Header = medal.Name,
				Body = medal.UnlockConditions[0].Description,
				Value = string.Format("<color={0}>{1}</color>", AdCommColors.BlueTextHex, medalRewardModels[medalService.ClaimedCount.Value].Reward),
				Icon = iconService.SmallIcon("scientist")
			});
		}

		private void OnMedalClaimed(MedalModel medal)
		{
			// Items are matched by header text, so two medals with the same name match the first
			// item added.
			Items.Remove(Items.FirstOrDefault(x => x.Header == medal.Name));
		}

		protected override void UpdateView()
		{
			var headerFormat = LocalizationService.Instance.TranslateToken(Items.Count <= 1 ? defaultHeaderId : defaultPluralHeaderId);
			// With one item or none, the translated singular header is used as it is. With 3
			// items, the plural format gets 3 as its argument.
			Header.Value = Items.Count <= 1 ? headerFormat : string.Format(headerFormat, Items.Count);

			var btnCopyToken = Items.Count <= 1 ? "Claim Medal" : "Claim All";
			ButtonCopy.Value = LocalizationService.Instance.TranslateToken(btnCopyToken);
		}

		public override void OnCtaActionClicked()
		{
			// No callbacks are passed; the item list is updated only by the claim events that
			// follow.
			medalService.ClaimAllMedals(null, null, null);
		}
	}
}
