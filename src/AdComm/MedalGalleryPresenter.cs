/*
 * Drives the medal gallery screen. On start it marks the gallery as opened in the game flags,
 * attaches a tutorial target to one tab, and rebuilds the medal list each time a tab is selected.
 * Each selection replaces the previous tab's broker subscriptions with new ones for the chosen
 * group, so the counts only track that group. OnDestroy disposes whatever subscriptions remain.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Adic;
using Adic.Container;
using AdComm.Extension.Fungus;
using FullInspector;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace AdComm
{
	public class MedalGalleryPresenter : BaseBehavior
	{
		private void Start()
		{
			this.Inject();
			this.gameModel.Flags["FTUE_MedalGalleryOpened"] = GameModel.FLAG_ON;
			this.WireFTUE();
			this.TabGroup.OnTabSelected.Subscribe(delegate(string group)
			{
				this.OnNewResourceGroup(group);
			}).AddTo(base.gameObject);
		}

		private void WireFTUE()
		{
			// Groups are visited in the tab dictionary's order. Because of the break below, only
			// the first group holding an unlocked medal gets the tutorial target.
			List<string> groups = this.TabGroup.MessageIds.Values.ToList<string>();
			foreach (string group in groups)
			{
				IEnumerable<MedalModel> medals = from m in this.gameModel.Medals
				where m.Group.Group == @group
				select m;
				if (medals.Any((MedalModel m) => m.State == AwardState.Unlocked))
				{
					ExtensionsToggle toggle = (from g in this.TabGroup.MessageIds
					where g.Value == @group
					select g).First<KeyValuePair<ExtensionsToggle, string>>().Key;
					TutorialTarget tutorialTarget = toggle.gameObject.AddComponent<TutorialTarget>();
					tutorialTarget.Id = "MedalsContainerTab";
					tutorialTarget.RegisterOn = TutorialTarget.ERegisterOn.Start;
					break;
				}
			}
		}

		private void OnDestroy()
		{
			this.resourceDisposable.Dispose();
		}

		private void OnNewResourceGroup(string group)
		{
			// Clear disposes the subscriptions of the previously shown group but keeps the
			// container usable for the new ones.
			this.resourceDisposable.Clear();
			List<MedalModel> medals = (from m in this.gameModel.Medals
			where m.Group.Group == @group
			select m).ToList<MedalModel>();
			// For example, five medals with two unlocked and one claimed start at 2 and 1, and one
			// claim event makes them 1 and 2.
			IntReactiveProperty unlocked = new IntReactiveProperty(medals.Count((MedalModel x) => x.State == AwardState.Unlocked));
			IntReactiveProperty claimed = new IntReactiveProperty(medals.Count((MedalModel x) => x.State == AwardState.Claimed));
			this.MedalsPresenter.WireData(medals, unlocked);
			// Counts are kept locally from broker events of this group's medals. A claim moves one
			// medal from unlocked to claimed, and an unlock adds one.
			MessageBroker.Default.Receive<MedalService.ClaimEvent>().Where(evt => evt.Medal.Group.Group == @group).Subscribe(delegate(MedalService.ClaimEvent evt)
			{
				unlocked.Value--;
				claimed.Value++;
			}).AddTo(this.resourceDisposable);
			MessageBroker.Default.Receive<MedalService.UnlockEvent>().Where(evt => evt.Medal.Group.Group == @group).Subscribe(delegate(MedalService.UnlockEvent evt)
			{
				unlocked.Value++;
			}).AddTo(this.resourceDisposable);
		}

		[Header("Tabs")]
		public TabGroup TabGroup;

		[Header("Medal List")]
		public ResourceGroupMedalPresenter MedalsPresenter;

		[Inject]
		private GameModel gameModel;

		[Inject]
		private IInjectionContainer container;

		private CompositeDisposable resourceDisposable = new CompositeDisposable();
	}
}
