/*
 * Drives timed production for generators. Ticks from a shared timer are converted to seconds and
 * count down every generator in the running list, and each completion publishes a
 * GeneratorCompleteEvent with the number of cycles and the total yield. WireGenerator has to be
 * called for each generator after injection. It keeps the running list in step with the
 * generator's CurrentState, starts or stops non-manual generators when their quantity or unlock
 * state changes, and watches the visible and unlock conditions through the condition service.
 * Every subscription goes into one CompositeDisposable, which Dispose releases.
 */
namespace AdComm {
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using Platforms;
	using static Resources;
	using UniRx;
	using UnityEngine;
	using Logger = Platforms.Logger.Logger;

	public class GeneratorRunnerService : IDisposable {
		[Adic.Inject( AdComm.TimerService.Timer.Generator )]
		private IObservable< TimeSpan > timer;
		[Adic.Inject] private IConditionService ConditionService;
		[Adic.Inject] private NavigationService navService;

		private readonly CompositeDisposable disposables = new CompositeDisposable();

		/// <summary>
		/// Holds only generators whose CurrentState is Running, kept sorted by GeneratorSort;
		/// OnTick reads it from the end.
		/// </summary>
		private readonly List< GeneratorModel > runningGenerators = new List< GeneratorModel >();

		public GeneratorRunnerService() {
		}

		[Adic.Inject] public void PostConstruct() {
			// Needs the injected timer, so it cannot run from the constructor; each tick's
			// TimeSpan becomes float seconds for OnTick.
			this.timer.Select( ts => ( float ) ts.TotalSeconds ).Subscribe( this.OnTick ).AddTo( this.disposables );
		}

		#region IDisposable

		public void Dispose() {
			this.disposables.Dispose();
		}

		#endregion

		public void WireGenerator( GeneratorModel generator ) {
			// The state property reports its current value on subscribe, so a generator already
			// Running when wired joins the list at once; Remove does nothing for a generator that
			// was not in the list.
			generator.CurrentState.Subscribe( v => {
				if ( v == GeneratorState.Running ) {
					this.runningGenerators.Add( generator );
					// The list is re-sorted after every add, so the running set stays ordered by
					// resource order.
					this.runningGenerators.Sort( this.GeneratorSort );
				}
				else {
					this.runningGenerators.Remove( generator );
				}
			} ).AddTo( this.disposables );

			// Skip(1) drops the value delivered on subscribe, so the start event fires only on
			// later changes to Running, not for a generator that loads already running.
			generator.CurrentState.Skip( 1 ).Where( v => v == GeneratorState.Running ).Subscribe( _ => {
				MessageBroker.Default.Publish( new GeneratorStartEvent( generator ) );
			} ).AddTo( this.disposables );

			// When the completion time drops below the time left, the drop is taken off the
			// remaining time, floored at zero: completion 10 to 6 with 8 left gives 8 - 4 = 4
			// left; with 5 left nothing changes.
			generator.RealCompletionTime.Pairwise().Subscribe( v => {
				if ( v.Current < generator.TimeRemaining.Value ) {
					generator.TimeRemaining.Value = Mathf.Max( 0, generator.TimeRemaining.Value - ( v.Previous - v.Current ) );
				}
			} ).AddTo( this.disposables );

			// Manual generators skip the automatic start on quantity or unlock changes; they run
			// only when something else sets them Running.
			if ( generator.GeneratorType != GeneratorData.Type.Manual ) {
				generator.QtyOwned.Subscribe( qty => {
					this.OnGeneratorQtyChanged( generator, qty );
				} ).AddTo( this.disposables );
				generator.Unlocked.Subscribe( state => {
					// A state with the Visible flag resets the timer to a full cycle and stops the
					// generator; any other state re-runs the quantity check, which starts it only
					// when the Unlocked flag is set and quantity is positive.
					if ( state.HasFlag( UnlockState.Visible ) ) {
						generator.TimeRemaining.Value = generator.RealCompletionTime.Value;
						generator.CurrentState.Value = GeneratorState.Stopped;
					}
					else {
						this.OnGeneratorQtyChanged( generator, generator.QtyOwned.Value );
					}
				} ).AddTo( this.disposables );
			}

			// Hidden generators wait for visibility first; visible ones only need the unlock
			// check; other states start no condition watching here.
			if ( generator.Unlocked.Value == UnlockState.Hidden ) {
				this.CheckVisibleCondition( generator );
			}
			else if ( generator.Unlocked.Value.HasFlag( UnlockState.Visible ) ) {
				this.CheckUnlockCondition( generator );
			}
		}

		/// <summary>
		/// Checks the condition now and, if it is unmet, monitors it; either way, becoming Visible
		/// leads straight into the unlock check.
		/// </summary>
		private void CheckVisibleCondition( GeneratorModel generator ) {
			if ( this.ConditionService.CheckCondition( generator.VisibleCondition ) ) {
				generator.Unlocked.Value = UnlockState.Visible;
				this.CheckUnlockCondition( generator );
			}
			else {
				this.ConditionService.MonitorCondition( generator.VisibleCondition ).Subscribe( _ => {
					generator.Unlocked.Value = UnlockState.Visible;
					this.CheckUnlockCondition( generator );
				} ).AddTo( this.disposables );
			}
		}

		private void CheckUnlockCondition( GeneratorModel generator ) {
			if ( this.ConditionService.CheckCondition( generator.UnlockCondition ) ) {
				generator.Unlocked.Value = UnlockState.Unlocked;
			}
			else {
				this.ConditionService.MonitorCondition( generator.UnlockCondition ).Subscribe( _ => {
					// Ignores the unlock signal unless the generator is currently Visible, so a
					// Hidden generator cannot skip to Unlocked.
					if ( !generator.Unlocked.Value.HasFlag( UnlockState.Visible ) ) {
						return;
					}

					generator.Unlocked.Value = UnlockState.Unlocked | UnlockState.ShowCelebration;
					( ReplayBroker.Default as IMessagePublisher ).Publish( new GeneratorUnlockEvent { Generator = generator } );

					if ( generator.GeneratorType == GeneratorData.Type.Manual ) {
						// Only manual generators open the celebration modal, passing the generator
						// Id.
						this.navService.CreateModal( "Prefabs/Modals/IndustryCelebrationModal", generator.Id );
					}
				} ).AddTo( this.disposables );
			}
		}

		/// <summary>
		/// Starts only from Stopped, so more quantity on a Running generator does not reset its
		/// cycle; zero or negative quantity stops it and resets the timer whatever its unlock
		/// state.
		/// </summary>
		private void OnGeneratorQtyChanged( GeneratorModel generator, double qty ) {
			// Start the timer if the generator has qty and is unlocked.
			if ( qty > 0 && generator.CurrentState.Value == GeneratorState.Stopped && generator.Unlocked.Value.HasFlag( UnlockState.Unlocked ) ) {
				generator.TimeRemaining.Value = generator.RealCompletionTime.Value;
				generator.CurrentState.Value = GeneratorState.Running;
			}
			// Stop the timer if generator is out of qty.
			else if ( qty <= 0 ) {
				generator.TimeRemaining.Value = generator.RealCompletionTime.Value;
				generator.CurrentState.Value = GeneratorState.Stopped;
			}
		}

		/// <summary>
		/// Walks backwards because stopping a manual generator removes it from this list through
		/// the state subscription during the loop.
		/// </summary>
		private void OnTick( float seconds ) {
			for ( int i = this.runningGenerators.Count - 1; i >= 0; i-- ) {
				var generator = this.runningGenerators[ i ];

				// If a generator completed more than once between ticks yield for all completions.
				if ( seconds < generator.TimeRemaining.Value ) {
					generator.TimeRemaining.Value -= seconds;
				}
				else {
					// One completion is counted for reaching the end of the current cycle; Cycle
					// generators add more below.
					var qty = 1;
					var isBonus = false;
					switch ( generator.GeneratorType ) {
						case GeneratorData.Type.Manual:
							// A manual generator completes once and stops. The crit roll compares
							// Random.value, which is between 0 and 1, with ChancePercent, so 0.25
							// means a 25% chance.
							generator.CurrentState.Value = GeneratorState.Stopped;
							generator.TimeRemaining.Value = 0;
							if ( generator.CritData != null ) {
								isBonus = UnityEngine.Random.value < generator.CritData.ChancePercent;
							}

							break;

						case GeneratorData.Type.Cycle: {
							// Overshoot past the end becomes extra cycles: 2 left, 5 per cycle, 13
							// seconds gives diff 11, qty 1 + 2 = 3, and 5 - (11 % 5) = 4 left.
							var diff = seconds - generator.TimeRemaining.Value;
							qty += ( int ) Mathf.Floor( diff / generator.RealCompletionTime.Value );
							generator.TimeRemaining.Value = generator.RealCompletionTime.Value - ( diff % generator.RealCompletionTime.Value );
							break;
						}

						// An unknown type logs an error, still yields one cycle and leaves the
						// timer as it is.
						default:
							Debug.LogErrorFormat( "Unknown generator type [{0}] for generator [{1}]", generator.GeneratorType, generator.Name );
							break;
					}

					// Yield per cycle times the number of cycles completed in this tick.
					var totalYield = generator.YieldAmount.Value * qty;

					// Bonus Rate only applies to manual generators
					if ( isBonus ) {
						// The multiplier is varied by up to plus or minus RangePercent and then
						// floored: Multiplier 3 with a variation of 1.05 floors 3.15 to 3, which
						// triples the yield.
						var critVariation = 1 + UnityEngine.Random.Range( -generator.CritData.RangePercent, generator.CritData.RangePercent );
						totalYield *= Math.Floor( generator.CritData.Multiplier * critVariation );
					}

					MessageBroker.Default.Publish( new GeneratorCompleteEvent( generator, qty, totalYield, isBonus ) );
				}
			}
		}

		/// <summary>
		/// Returns -1 when left's resource order is lower, 0 for the same resource type, and 1
		/// otherwise.
		/// </summary>
		private int GeneratorSort( GeneratorModel left, GeneratorModel right ) {
			if ( left.ResourceType.Order < right.ResourceType.Order ) {
				return -1;
			}

			return left.ResourceType == right.ResourceType ? 0 : 1;
		}

		#region Events/Commands

		public struct GeneratorStartEvent {
			public readonly GeneratorModel Generator;

			public GeneratorStartEvent( GeneratorModel generator ) {
				this.Generator = generator;
			}
		}

		/// <summary>
		/// Published once per completion batch in a tick; Qty is the number of cycles and
		/// TotalYield already includes any crit multiplier.
		/// </summary>
		public struct GeneratorCompleteEvent {
			public GeneratorModel Generator;
			public Int32 Qty;
			public Double TotalYield;
			public Boolean IsBonus;

			public GeneratorCompleteEvent( GeneratorModel generator, Int32 qty, Double totalYield, Boolean isBonus = false ) {
				this.Generator = generator;
				this.Qty = qty;
				this.TotalYield = totalYield;
				this.IsBonus = isBonus;
			}
		}

		/// <summary>
		/// Published through ReplayBroker by CheckUnlockCondition when a visible generator meets
		/// its unlock condition.
		/// </summary>
		public struct GeneratorUnlockEvent {
			public GeneratorModel Generator;
		}

		#endregion
	}
}
