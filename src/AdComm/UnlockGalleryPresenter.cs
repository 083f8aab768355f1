/*
 * Tracks how many unlocks in each gallery group are unlocked and how many are claimed. Start
 * injects the model, sets the gallery-opened flag, then wires and subscribes. For each group key
 * set in the inspector, the model's unlocks of that group seed two reactive counters. These are
 * handed to the group's presenter, and the unlocked count drives its badge. Claim and unlock
 * events then adjust the counters.
 */
using Adic;
using AdComm;
using FullInspector;
using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;

namespace AdComm {
public class UnlockGalleryPresenter : BaseBehavior {

    [Serializable]
    public struct UnlockGroupInfo {
        public NumberBadgeView badgeView;
        public ResourceGroupUnlockPresenter presenter;
    }

    //assign from inspector
    public Dictionary<string, UnlockGroupInfo> UnlockGroups;

    [Inject]
    private GameModel model;

    //wired per group
    private Dictionary<string, IntReactiveProperty> resourceGroupClaimedCounts = new Dictionary<string, IntReactiveProperty>();
    private Dictionary<string, IntReactiveProperty> resourceGroupUnlockedCounts = new Dictionary<string, IntReactiveProperty>();

    private void Start() {
        this.Inject();
        model.Flags["FTUE_UnlockGalleryOpened"] = GameModel.FLAG_ON;

        WireSubPresenters();
        SubscribeToEvents();
    }

    private void WireSubPresenters() {
        //iterate over all subpresenters. wire data and badge view subscriptions
        foreach (var kvp in UnlockGroups) {
            // Groups are matched by comparing Group.ToString() with the inspector key.
            var resourceUnlock = model.Unlocks.Where(v => v.Group.ToString() == kvp.Key);
            // Materializing once keeps the two Count calls and WireData from each re-running the
            // filter.
            UnlockModel[] resourceUnlocks = resourceUnlock as UnlockModel[] ?? resourceUnlock.ToArray();
            resourceGroupClaimedCounts[kvp.Key] = new IntReactiveProperty(resourceUnlocks.Count(x => x.State == AwardState.Claimed));
            resourceGroupUnlockedCounts[kvp.Key] = new IntReactiveProperty(resourceUnlocks.Count(x => x.State == AwardState.Unlocked));

            var info = kvp.Value;
            info.presenter.WireData(resourceUnlocks, resourceGroupUnlockedCounts[kvp.Key], resourceGroupClaimedCounts[kvp.Key]);
            resourceGroupUnlockedCounts[kvp.Key].SubscribeToProperty(kvp.Value.badgeView.Value);
        }
    }

    private void SubscribeToEvents() {
        // The handlers index by Group.Id, so an event for a group with no entry in UnlockGroups
        // throws KeyNotFoundException.
        MessageBroker.Default.Receive<UnlockService.ClaimEvent>()
            .Subscribe(evt => {
                // A claim moves one unlock from unlocked to claimed: 3 unlocked and 1 claimed
                // become 2 and 2.
                resourceGroupClaimedCounts[evt.Unlock.Group.Id].Value++;
                resourceGroupUnlockedCounts[evt.Unlock.Group.Id].Value--;
            }).AddTo(gameObject);

        // Only Unlocked events count; UnapplyUnlock publishes Locked ones.
        MessageBroker.Default.Receive<UnlockService.UnlockEvent>()
            .Where(ev => ev.Type == UnlockService.UnlockEvent.EType.Unlocked)
            .Subscribe(ev => {
                resourceGroupUnlockedCounts[ev.Unlock.Group.Id].Value++;
            }).AddTo(gameObject);
    }
}
}
