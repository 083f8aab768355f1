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

	void Start() {
		if (null == unclaimedMedalsObservable) {
			this.Inject();
			var gameModel = container.Resolve<AdComm.GameModel>();

			// DistinctUntilChanged keeps the badge event from firing again when the value is set
			// to the same value.
			unclaimedMedalsObservable = unclaimedMedals.DistinctUntilChanged();
			unclaimedMedals.Value = gameModel.Medals.Exists(medal => medal.State == AdComm.AwardState.Unlocked);

			// These broker subscriptions are never disposed and last for the whole app session;
			// any claim clears the flag even if other medals stay unclaimed.
			MessageBroker.Default.Receive<AdComm.MedalService.UnlockEvent>().Subscribe(_ => unclaimedMedals.Value = true);
			MessageBroker.Default.Receive<AdComm.MedalService.ClaimEvent>().Subscribe(_ => unclaimedMedals.Value = false);
		}
		
		unclaimedMedalsObservable.Subscribe(v => { OnUnclaimedMedals.Invoke(v); }).AddTo(gameObject);
		// Invoked directly so the badge matches the current state before any change arrives.
		OnUnclaimedMedals.Invoke(unclaimedMedals.Value);
	}

	public void ClearFlag() {
		unclaimedMedals.Value = false;
	}
}
