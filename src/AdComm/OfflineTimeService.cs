/*
 * Measures how long the app spent paused or unfocused once the game has started. On return, a gap
 * over 15 minutes dispatches RebootCommand, and a shorter one adds the elapsed time to all timers
 * through TimerService.
 */
namespace AdComm {
	using System;
	using Adic;
	using UniRx;

	public class OfflineTimeService : IDisposable {
		/// <summary>
		/// Compared with TotalMinutes using strict greater-than, so exactly 15 minutes still adds
		/// time instead of rebooting.
		/// </summary>
		private const double UNPAUSE_CAUSES_REBOOT_MINUTES = 15.0;

		[Inject] private TimerService timerService;

		[Inject] private ICommandDispatcher dispatcher;

		private CompositeDisposable disposables = new CompositeDisposable();

		private Boolean isPaused;

		private DateTime pauseTime;

		/// <summary>
		/// Take(1) reacts only to the first GameStartedEvent; focus loss is mapped to true and
		/// merged with pause, and DistinctUntilChanged folds a pause plus focus loss into one
		/// event.
		/// </summary>
		public OfflineTimeService() {
			(ReplayBroker.Default as IMessageReceiver ).Receive<GameController.GameStartedEvent>().Take( 1 )
				.Subscribe( _ => {
					// Once the game has started, track when the app is paused or un-focused and when it comes back
					Observable.EveryApplicationPause()
						.Merge( Observable.EveryApplicationFocus().Select( v => !v ) )
						.DistinctUntilChanged()
						.Subscribe( this.OnPauseEvent ).AddTo( this.disposables );
				} ).AddTo( this.disposables );
		}

		private void OnPauseEvent( bool isPaused ) {
			if ( isPaused ) {
				this.OnPause();
			}
			else {
				this.OnUnpause();
			}
		}

		private void OnPause() {
			this.isPaused = true;
			this.pauseTime = DateTime.UtcNow;
		}

		private void OnUnpause() {
			// Ignores a return that had no pause recorded before it.
			if ( !this.isPaused ) {
				return;
			}

			var duration = DateTime.UtcNow - this.pauseTime;

			if ( duration.TotalMinutes > UNPAUSE_CAUSES_REBOOT_MINUTES ) {
				this.dispatcher.Dispatch<Command.RebootCommand>();
			}
			else {
				// Short gaps are added to every timer, so generators catch up on the time away.
				this.timerService.AddTimeToAll( duration, false );
			}
		}

		public void Dispose() {
			this.disposables.Dispose();
		}
	}
}
