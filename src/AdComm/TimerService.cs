namespace AdComm {
	using System;
	using System.Collections.Generic;
	using UniRx;
	using UnityEngine;
	using Logger = Platforms.Logger.Logger;

	/// <summary>
	/// The game clocks. While the clock runs, every timer emits the time since its previous tick
	/// once each engine frame. Time added from outside (offline and paused time) is emitted at once,
	/// also while the clock is stopped. The generator timer also carries the time granted over
	/// time (resource surges), spread over their lifetime.
	/// </summary>
	public class TimerService {
		/// <summary>
		/// The timers, also used as the injection ids of their streams.
		/// </summary>
		public enum Timer {
			Standard,
			Generator
		}

		// Indexed by Timer; Standard ticks before Generator, so a bonus that expires in a tick no
		// longer affects the generator yield of that tick.
		private readonly Clock[] clocks;

		private IDisposable frames;

		private float lastTime;

		private readonly Logger logger;

		public TimerService() {
			this.logger = Logger.GetLogger( this );
			var timers = ( Timer[] ) Enum.GetValues( typeof( Timer ) );
			this.clocks = new Clock[ timers.Length ];
			foreach ( var timer in timers ) {
				this.clocks[ ( int ) timer ] = new Clock();
			}
		}

		/// <summary>
		/// Emits the time since the previous tick of this timer.
		/// </summary>
		public IObservable< TimeSpan > GetTimer( Timer timer ) {
			return this.clocks[ ( int ) timer ].Ticks.AsObservable();
		}

		/// <summary>
		/// A scheduler on this timer: its Now moves with the timer's ticks, and a scheduled action
		/// runs once the timer has advanced by its due time.
		/// </summary>
		public IScheduler GetScheduler( Timer timer ) {
			return this.clocks[ ( int ) timer ];
		}

		/// <summary>
		/// Starts the frame ticks; the first one carries the time since this call. Starting a
		/// running clock does nothing.
		/// </summary>
		public void StartClock() {
			if ( this.frames != null ) {
				return;
			}

			this.logger.Debug( "Clock started" );
			this.lastTime = Time.time;
			this.frames = Observable.EveryUpdate().Subscribe( _ => {
				var now = Time.time;
				var elapsed = TimeSpan.FromSeconds( now - this.lastTime );
				this.lastTime = now;
				this.Tick( elapsed, true );
			} );
		}

		/// <summary>
		/// Stops the frame ticks until the next StartClock; time added meanwhile is still emitted.
		/// </summary>
		public void StopClock() {
			if ( this.frames == null ) {
				return;
			}

			this.logger.Debug( "Clock stopped" );
			this.frames.Dispose();
			this.frames = null;
		}

		/// <summary>
		/// Emits the time on every timer at once, whether the clock runs or not. Offline time (the
		/// default) passed before this session started, so the schedulers' Now, which starts at the
		/// real time, stays; time paused inside the session (offline false) moves their Now too.
		/// </summary>
		public void AddTimeToAll( TimeSpan time, bool offline = true ) {
			this.Tick( time, !offline );
		}

		/// <summary>
		/// Adds the amount to the timer bit by bit: each tick carries the share of its time in the
		/// lifetime (seconds), until the whole amount is given. A zero lifetime gives it all on the
		/// next tick.
		/// </summary>
		public void AddTimeOverTime( Timer timer, TimeSpan amount, uint lifetime ) {
			this.clocks[ ( int ) timer ].AddOverTime( amount, lifetime );
		}

		private void Tick( TimeSpan elapsed, bool movesNow ) {
			for ( var i = 0; i < this.clocks.Length; i++ ) {
				this.clocks[ i ].Tick( elapsed, movesNow );
			}
		}

		private class OverTime {
			public TimeSpan Remaining;
			public double PerSecond;
		}

		private class Scheduled {
			public TimeSpan Due;
			public Action Action;
		}

		private class Clock : IScheduler {
			public readonly Subject< TimeSpan > Ticks = new Subject< TimeSpan >();

			private readonly List< OverTime > overTime = new List< OverTime >();

			private readonly List< Scheduled > scheduled = new List< Scheduled >();

			private DateTimeOffset now = DateTimeOffset.UtcNow;

			// All the time this clock has emitted; scheduled actions fall due against it, while Now
			// moves only with the time that passed in this session.
			private TimeSpan total = TimeSpan.Zero;

			public DateTimeOffset Now {
				get { return this.now; }
			}

			public IDisposable Schedule( TimeSpan dueTime, Action action ) {
				var item = new Scheduled { Due = this.total + ( dueTime > TimeSpan.Zero ? dueTime : TimeSpan.Zero ), Action = action };
				this.scheduled.Add( item );
				return Disposable.Create( () => this.scheduled.Remove( item ) );
			}

			public void AddOverTime( TimeSpan amount, uint lifetime ) {
				this.overTime.Add( new OverTime {
					Remaining = amount,
					PerSecond = lifetime == 0 ? double.PositiveInfinity : amount.TotalSeconds / lifetime
				} );
			}

			public void Tick( TimeSpan elapsed, bool movesNow ) {
				var extra = TimeSpan.Zero;
				for ( var i = this.overTime.Count - 1; i >= 0; i-- ) {
					var grant = this.overTime[ i ];
					var share = grant.Remaining;
					var due = grant.PerSecond * elapsed.TotalSeconds;
					if ( due < share.TotalSeconds ) {
						share = TimeSpan.FromSeconds( due );
					}

					grant.Remaining -= share;
					extra += share;
					if ( grant.Remaining <= TimeSpan.Zero ) {
						this.overTime.RemoveAt( i );
					}
				}

				var tick = elapsed + extra;
				this.total += tick;
				if ( movesNow ) {
					this.now += elapsed;
				}

				this.Ticks.OnNext( tick );

				for ( var i = 0; i < this.scheduled.Count; ) {
					var item = this.scheduled[ i ];
					if ( item.Due <= this.total ) {
						this.scheduled.RemoveAt( i );
						item.Action();
					}
					else {
						i++;
					}
				}
			}
		}
	}
}
