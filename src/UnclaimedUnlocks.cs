using Adic;
using Adic.Container;
using UniRx;
using UnityEngine;
using UnityEngine.Events;

public class UnclaimedUnlocks : MonoBehaviour {
	[System.Serializable]
	public class UnclaimedUnlocksEvent : UnityEvent<bool> { }

	// Property and Event that indicates there are unclaimed unlocks.
	public UnclaimedUnlocksEvent OnUnclaimedUnlocks;

	[Inject] private IInjectionContainer container;
	/// <summary>
	/// Static so every badge instance shares one flag; only the first Start sets it up and
	/// subscribes to the broker.
	/// </summary>
	static ReactiveProperty<bool> unclaimedUnlocks = new ReactiveProperty<bool>();
	static IObservable<bool> unclaimedUnlocksObservable;
	// The latest badge's game model, which a reboot replaces; a claim counts what it still holds.
	static AdComm.GameModel gameModel;

	void Start() {
		this.Inject();
		gameModel = container.Resolve<AdComm.GameModel>();
		if(null == unclaimedUnlocksObservable) {
			// DistinctUntilChanged keeps the badge event from firing again when the value is set
			// to the same value.
			unclaimedUnlocksObservable = unclaimedUnlocks.DistinctUntilChanged();
			unclaimedUnlocks.Value = gameModel.Unlocks.Exists(unlock => unlock.State == AdComm.AwardState.Unlocked);

			// These broker subscriptions live for the whole app session; a claim clears the flag
			// only when no other unlock stays unclaimed. Only Unlocked events set it; UnapplyUnlock
			// publishes Locked ones.
			MessageBroker.Default.Receive<AdComm.UnlockService.UnlockEvent>().Where(evt => evt.Type == AdComm.UnlockService.UnlockEvent.EType.Unlocked).Subscribe(_ => unclaimedUnlocks.Value = true);
			MessageBroker.Default.Receive<AdComm.UnlockService.ClaimEvent>().Subscribe(_ => unclaimedUnlocks.Value = gameModel.Unlocks.Exists(unlock => unlock.State == AdComm.AwardState.Unlocked));
		}

		unclaimedUnlocksObservable.Subscribe(v => { OnUnclaimedUnlocks.Invoke(v); }).AddTo(gameObject);
		// Invoked directly so the badge matches the current state before any change arrives.
		OnUnclaimedUnlocks.Invoke(unclaimedUnlocks.Value);
	}

	public void ClearFlag() {
		unclaimedUnlocks.Value = false;
	}
}
