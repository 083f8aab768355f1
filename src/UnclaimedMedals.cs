using Adic;
using Adic.Container;
using UniRx;
using UnityEngine;
using UnityEngine.Events;

public class UnclaimedMedals : MonoBehaviour {
	[System.Serializable] public class UnclaimedMedalsEvent : UnityEvent<bool> {}

	// Property and Event that indicates there are unclaimed medals.
	public UnclaimedMedalsEvent OnUnclaimedMedals;

	[Inject] private IInjectionContainer container;
	/// <summary>
	/// Static so every badge instance shares one flag; only the first Start sets it up and
	/// subscribes to the broker.
	/// </summary>
	static ReactiveProperty<bool> unclaimedMedals = new ReactiveProperty<bool>();
	static IObservable<bool> unclaimedMedalsObservable; 
	// The latest badge's game model, which a reboot replaces; a claim counts what it still holds.
	static AdComm.GameModel gameModel;

	void Start() {
		this.Inject();
		gameModel = container.Resolve<AdComm.GameModel>();
		if (null == unclaimedMedalsObservable) {
			// DistinctUntilChanged keeps the badge event from firing again when the value is set
			// to the same value.
			unclaimedMedalsObservable = unclaimedMedals.DistinctUntilChanged();
			unclaimedMedals.Value = gameModel.Medals.Exists(medal => medal.State == AdComm.AwardState.Unlocked);

			// These broker subscriptions are never disposed and last for the whole app session;
			// a claim clears the flag only when no other medal stays unclaimed.
			MessageBroker.Default.Receive<AdComm.MedalService.UnlockEvent>().Subscribe(_ => unclaimedMedals.Value = true);
			MessageBroker.Default.Receive<AdComm.MedalService.ClaimEvent>().Subscribe(_ => unclaimedMedals.Value = gameModel.Medals.Exists(medal => medal.State == AdComm.AwardState.Unlocked));
		}
		
		unclaimedMedalsObservable.Subscribe(v => { OnUnclaimedMedals.Invoke(v); }).AddTo(gameObject);
		// Invoked directly so the badge matches the current state before any change arrives.
		OnUnclaimedMedals.Invoke(unclaimedMedals.Value);
	}

	public void ClearFlag() {
		unclaimedMedals.Value = false;
	}
}
