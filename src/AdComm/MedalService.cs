/*
 * Tracks medals through Locked, Unlocked and Claimed and keeps three reactive counters in step
 * with their states. WireData must run first: it copies the medal and reward lists, counts every
 * medal as locked, and then either adjusts the counters for a saved state or subscribes to the
 * condition service so the medal unlocks when its conditions are met. A claim pays the reward at
 * the index equal to the current claimed count, so the nth claim gets the nth reward whichever
 * medal it is. Unlocks and claims publish events on MessageBroker.
 */
namespace AdComm {
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using Adic;
	using Platforms;
	using UniRx;
	using UnityEngine;
	using Logger = Platforms.Logger.Logger;

	public class MedalService : IDisposable {
		public struct ClaimEvent {
			public MedalModel Medal;
			public RewardModel Reward;
			public double ValueAddedToPiggyBank;
		}

		public struct UnlockEvent {
			public MedalModel Medal;
		}

		[Inject] private IConditionService conditionService;
		[Inject] private GameModel GameModel;

		/// <summary>
		/// Starts at the full medal count in WireData and is lowered as WireMedal finds saved
		/// unlocked or claimed medals.
		/// </summary>
		public readonly IntReactiveProperty LockedCount = new IntReactiveProperty();
		public readonly IntReactiveProperty UnlockedCount = new IntReactiveProperty( 0 );
		public readonly IntReactiveProperty ClaimedCount = new IntReactiveProperty( 0 );

		private List< MedalModel >
			availableMedals = new List< MedalModel >(); // List of medals that aren't claimed, even if they are unlocked

		private List< MedalRewardModel > medalRewards = new List< MedalRewardModel >();

		/// <summary>
		/// Keyed by medal Id, holding only the live condition-monitoring subscriptions.
		/// </summary>
		private readonly Dictionary< string, IDisposable > medalDisposables = new Dictionary< string, IDisposable >();

		public MedalService() {
		}

		public void WireData( List< MedalModel > medals, List< MedalRewardModel > medal_rewards ) {
			this.availableMedals = new List< MedalModel >( medals );
			this.medalRewards = new List< MedalRewardModel >( medal_rewards );

			this.LockedCount.Value = this.availableMedals.Count;
			// Runs backwards because WireMedal removes claimed medals from this same list.
			for ( int i = this.availableMedals.Count - 1; i >= 0; i-- ) {
				this.WireMedal( this.availableMedals[ i ] );
			}
		}

		public void WireRewardsData( List< MedalRewardModel > medal_rewards ) {
			this.medalRewards = new List< MedalRewardModel >( medal_rewards );
		}

		#region IDisposable

		public void Dispose() {
			foreach ( var key in this.medalDisposables.Keys ) {
				this.medalDisposables[ key ].Dispose();
			}
		}

		#endregion

		private void WireMedal( MedalModel medal ) {
			if ( medal.State == AwardState.Claimed ) {
				this.LockedCount.Value--;
				this.ClaimedCount.Value++;
				this.availableMedals.Remove( medal );
				return;
			}

			if ( medal.State == AwardState.Unlocked ) {
				this.LockedCount.Value--;
				this.UnlockedCount.Value++;
				return;
			}

			// A medal with no conditions stays Locked and counted in LockedCount, with nothing
			// here to unlock it.
			if ( medal.UnlockConditions.Length == 0 ) {
				Debug.LogWarningFormat( "[MedalService] Medal [{0}] [{1}] has no conditions, ignoring.", medal.Id, medal.Name );
				return;
			}

			var conditionsMet = this.conditionService.MonitorConditions( medal.UnlockConditions );
			// A later wiring of the same Id overwrites the stored subscription; UnlockMedal
			// disposes it and removes it.
			this.medalDisposables[ medal.Id ] = conditionsMet.Subscribe( _ => { this.UnlockMedal( medal ); } );
		}

		public void ClaimMedal( MedalModel medal, Action onSuccess = null, Action onFailure = null ) {
			// Only Unlocked medals can be claimed; any other state reports failure and changes
			// nothing.
			if ( medal.State != AwardState.Unlocked ) {
				if ( onFailure != null ) onFailure();
				return;
			}

			Action onMedalSaveComplete = () => {
				// The reward index is the claimed count before the increment: with 2 already
				// claimed, the third claim uses medalRewards[2], so the rewards list needs at
				// least as many entries as claims.
				var medalReward = this.medalRewards[ this.ClaimedCount.Value ];
				this.OnClaimComplete( medal, medalReward, onSuccess );
			};


			onMedalSaveComplete();
		}

		public void ClaimMedals( IEnumerable< MedalModel > medals, Action onSuccess = null, Action onFailure = null,
			Action onFinishCallback = null ) {
			this.ProcessClaimMedals( medals, onSuccess, onFailure, onFinishCallback );
		}

		public void ClaimAllMedals( Action onSuccess = null, Action onFailure = null, Action onFinishCallback = null ) {
			this.ProcessClaimMedals( this.availableMedals, onSuccess, onFailure, onFinishCallback );
		}

		private void ProcessClaimMedals( IEnumerable< MedalModel > medals, Action onSuccess = null, Action onFailure = null,
			Action onFinishCallback = null ) {
			// Filtering to Unlocked first means onFailure is never reached from here; onSuccess
			// runs once per medal and onFinishCallback once after all of them.
			medals
				.Where( m => m.State == AwardState.Unlocked )
				.ToList().
				ForEach( m => {
					this.ClaimMedal( m, onSuccess, onFailure );
				} );

			if ( onFinishCallback != null ) {
				onFinishCallback.Invoke();
			}
		}

		private void OnClaimComplete( MedalModel medal, MedalRewardModel reward, Action onSuccess = null ) {
			// Reads the same reward entry that was passed as reward and credits its Reward to the
			// "SC" currency resource and its PiggyBank amount to the piggy bank.
			var sc = this.medalRewards[ this.ClaimedCount.Value ].Reward;
			var pb = this.medalRewards[ this.ClaimedCount.Value ].PiggyBank;

			GameModel.Resources[Resources.GetByCurrency( "SC" )].Value += sc; 
			GameModel.PiggyBank.Value += pb;

			// Update Medal Properties.
			this.UnlockedCount.Value--;
			// Must happen after the reads above, since it moves the reward index on to the next
			// claim.
			this.ClaimedCount.Value++;
			medal.State = AwardState.Claimed;

			MessageBroker.Default.Publish( new ClaimEvent {
				Medal = medal,
				Reward = new RewardModel { RewardId = Resources.GetByCurrency( "SC" ).Id, Value = reward.Reward },
				ValueAddedToPiggyBank = pb
			} );

			if ( onSuccess != null ) {
				onSuccess();
			}
		}

		/// <summary>
		/// Has no state check, so each call moves one from LockedCount to UnlockedCount.
		/// </summary>
		public void UnlockMedal( MedalModel medal ) {
			this.LockedCount.Value--;
			this.UnlockedCount.Value++;
			medal.State = AwardState.Unlocked;

			// Cancel monitoring for conditions
			if ( this.medalDisposables.ContainsKey( medal.Id ) ) {
				this.medalDisposables[ medal.Id ].Dispose();
				this.medalDisposables.Remove( medal.Id );
			}

			MessageBroker.Default.Publish( new UnlockEvent {
				Medal = medal
			} );
		}

		/// <summary>
		/// Reverses a medal's progress: a claimed medal goes back into availableMedals, and an
		/// unlocked one has its counter lowered. The medal is then set Locked, counted, and
		/// re-wired so its conditions are watched again.
		/// </summary>
		public void LockMedal( MedalModel medal ) {
			switch ( medal.State ) {
				case AwardState.Claimed:
					this.ClaimedCount.Value--;
					this.availableMedals.Add( medal );
					break;
				case AwardState.Unlocked:
					this.UnlockedCount.Value--;
					// Cancel monitoring for conditions
					IDisposable disposable;
					if ( this.medalDisposables.TryGetValue( medal.Id, out disposable ) ) {
						disposable.Dispose();
					}

					break;
			}

			medal.State = AwardState.Locked;
			this.LockedCount.Value++;
			this.WireMedal( medal );
		}
	}
}
