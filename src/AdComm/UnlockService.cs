/*
 * Tracks unlocks through locked, unlocked and claimed states and keeps a counter for each state.
 * WireData copies the list, listens for this service's own unlock and claim messages, and wires
 * each unlock. A claimed unlock has its reward dispatched and leaves the list. Any other unlock
 * with conditions gets a condition monitor that publishes an unlock message. A claim dispatches a
 * reward command; its completion moves the counters, marks the unlock claimed and publishes a
 * claim message, whose handler removes the unlock and stops its monitor. UnapplyUnlock reverses
 * either state and wires the unlock again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Adic;
using AdComm.Command;
using UniRx;
using UnityEngine;

namespace AdComm
{
	public class UnlockService : IDisposable
	{
		public struct UnlockEvent
		{
			public enum EType
			{
				Locked,
				Unlocked
			}

			public UnlockModel Unlock;
			public EType Type;

			public UnlockEvent(UnlockModel unlockModel, EType type)
			{
				Unlock = unlockModel;
				Type = type;
			}
		}

		public struct ClaimEvent
		{
			public UnlockModel Unlock;
		}

		[Inject]
		public IConditionService ConditionService;

		[Inject]
		public ICommandDispatcher Dispatcher;

		/// <summary>
		/// Unlocks not yet claimed; ClaimAllUnlocks claims from this list.
		/// </summary>
		private List<UnlockModel> availableUnlocks;

		private CompositeDisposable disposables = new CompositeDisposable();
		/// <summary>
		/// Condition-monitor subscriptions keyed by unlock, so one unlock's monitor can be stopped
		/// on its own.
		/// </summary>
		private Dictionary<UnlockModel, IDisposable> unlockDisposables = new Dictionary<UnlockModel, IDisposable>();

		public readonly IntReactiveProperty LockedCount = new IntReactiveProperty();
		public readonly IntReactiveProperty UnlockedCount = new IntReactiveProperty(0);
		public readonly IntReactiveProperty ClaimedCount = new IntReactiveProperty(0);

		public void WireData(List<UnlockModel> unlocks)
		{
			availableUnlocks = new List<UnlockModel>(unlocks);
			// Every unlock starts out counted as locked; WireUnlock decrements this count for
			// unlocks already claimed.
			LockedCount.Value = availableUnlocks.Count;
			MessageBroker.Default.Receive<UnlockEvent>()
				.Where(evt => evt.Type == UnlockEvent.EType.Unlocked)
				.Subscribe(evt => { UnlockUnlock(evt.Unlock); })
				.AddTo(disposables);
			MessageBroker.Default.Receive<ClaimEvent>()
				.Subscribe(evt => { ApplyUnlock(evt.Unlock); })
				.AddTo(disposables);
			// The loop runs backwards because wiring a claimed unlock removes it from
			// availableUnlocks, and this keeps the indices still to visit valid.
			for (int i = availableUnlocks.Count - 1; i >= 0; i--)
			{
				WireUnlock(availableUnlocks[i]);
			}
		}

		public void Dispose()
		{
			disposables.Dispose();
			foreach (var u in unlockDisposables.Keys)
			{
				unlockDisposables[u].Dispose();
			}
		}

		public void ClaimUnlock(UnlockModel unlock, Action onSuccess = null, Action onFailure = null)
		{
			// An unlock in any other state is ignored, and neither callback runs.
			if (unlock.State == AwardState.Unlocked)
			{
				Action onClaimComplete = () => { OnClaimComplete(unlock, onSuccess); };
				Dispatcher.Dispatch<GrantRewardCommand>(unlock.Reward, onClaimComplete, onFailure);
			}
		}

		public void ClaimUnlocks(IEnumerable<UnlockModel> unlocks, Action onSuccess = null, Action onFailure = null, Action onFinishCallback = null)
		{
			ProcessClaimUnlocks(unlocks, onSuccess, onFailure, onFinishCallback);
		}

		public void ClaimAllUnlocks(Action onSuccess = null, Action onFailure = null, Action onFinishCallback = null)
		{
			ProcessClaimUnlocks(availableUnlocks, onSuccess, onFailure, onFinishCallback);
		}

		private void ProcessClaimUnlocks(IEnumerable<UnlockModel> unlocks, Action onSuccess = null, Action onFailure = null, Action onFinishCallback = null)
		{
			// The filtered copy keeps the loop stable when a completed claim removes entries from
			// availableUnlocks, the list that ClaimAllUnlocks passes in. onFinishCallback runs
			// once after the loop, even if no unlock qualified.
			unlocks.Where(u => u.State == AwardState.Unlocked).ToList().ForEach(u => { ClaimUnlock(u, onSuccess, onFailure); });
			if (onFinishCallback != null)
			{
				onFinishCallback();
			}
		}

		private void OnClaimComplete(UnlockModel unlock, Action onSuccess = null)
		{
			// One unlock moves from the unlocked count to the claimed count. The claim message
			// below reaches ApplyUnlock through the subscription made in WireData.
			UnlockedCount.Value--;
			ClaimedCount.Value++;
			unlock.State = AwardState.Claimed;
			MessageBroker.Default.Publish(new ClaimEvent { Unlock = unlock });
			if (onSuccess != null)
			{
				onSuccess();
			}
		}

		private void WireUnlock(UnlockModel unlockModel)
		{
			if (unlockModel.State == AwardState.Claimed)
			{
				LockedCount.Value--;
				ClaimedCount.Value++;
				// The saved reward is dispatched with no callbacks, and the unlock leaves the
				// available list straight away.
				Dispatcher.Dispatch<GrantRewardCommand>(unlockModel.Reward);
				ApplyUnlock(unlockModel);
			}
			else if (unlockModel.UnlockConditions.Length > 0)
			{
				// Each value the monitor emits publishes an unlock message, which UnlockUnlock
				// handles. The subscription is kept here so that it can be disposed later.
				unlockDisposables[unlockModel] = ConditionService.MonitorConditions(unlockModel.UnlockConditions)
					.Subscribe(_ => { MessageBroker.Default.Publish(new UnlockEvent(unlockModel, UnlockEvent.EType.Unlocked)); });
			}
			else
			{
				// An unlock with no conditions stays locked and stays in LockedCount.
				Debug.LogWarningFormat("Unlock [{0}] [{1}] has no conditions, [UnlockService] ignoring.", unlockModel.Id, unlockModel.Name);
			}
		}

		private void UnlockUnlock(UnlockModel unlock)
		{
			// Any published unlock message changes the counters, whether or not this service's
			// monitors sent it.
			LockedCount.Value--;
			UnlockedCount.Value++;
			unlock.State = AwardState.Unlocked;
		}

		private void ApplyUnlock(UnlockModel unlock)
		{
			availableUnlocks.Remove(unlock);
			if (unlockDisposables.ContainsKey(unlock))
			{
				unlockDisposables[unlock].Dispose();
				unlockDisposables.Remove(unlock);
			}
		}

		/// <summary>
		/// A claimed unlock has its reward removed and returns to the available list. An unlocked
		/// one loses its monitor subscription; its dictionary entry is then replaced by WireUnlock.
		/// </summary>
		public void UnapplyUnlock(UnlockModel unlock)
		{
			switch (unlock.State)
			{
				case AwardState.Claimed:
					ClaimedCount.Value--;
					Dispatcher.Dispatch<RemoveRewardCommand>(unlock.Reward);
					availableUnlocks.Add(unlock);
					break;
				case AwardState.Unlocked:
					UnlockedCount.Value--;
					IDisposable disposable;
					if (unlockDisposables.TryGetValue(unlock, out disposable))
					{
						disposable.Dispose();
					}
					break;
			}
			unlock.State = AwardState.Locked;
			LockedCount.Value++;
			// The WireData subscription drops locked messages, so this message does not change the
			// counters here.
			MessageBroker.Default.Publish(new UnlockEvent(unlock, UnlockEvent.EType.Locked));
			WireUnlock(unlock);
		}
	}
}
