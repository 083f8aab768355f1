namespace AdComm {
	using System;
	using Assets.SimpleAndroidNotifications;
	using UniRx;
	using UnityEngine;
	using static Resources;
	using System.Linq;

	/// <summary>
	/// Schedules one local notification for when the longest remaining timed ad experiment ends,
	/// while the app is paused or quitting.
	/// </summary>
	public class NotificationService : IDisposable {
		[Adic.Inject] private GameModel game;

		private CompositeDisposable disposables = new CompositeDisposable();

		public NotificationService() {
		}

		public void Init() {
			// Clear all existing notifications.
			this.ClearAllNotifications();

			// Once the app has fully quit schedule new ones (note this may not be called on Android if you swipe the app away, but only if the OS closes it)
			Observable.OnceApplicationQuit().Subscribe( _ => { this.ScheduleNotifications( true ); } ).AddTo( this.disposables );

			// Once the app is paused or un-focused (comes back after being paused or un-focused) clear all existing notifications
			Observable.EveryApplicationPause()
				.Merge( Observable.EveryApplicationFocus().Select( v => !v ) )
				.DistinctUntilChanged()
				.Subscribe( this.ScheduleNotifications ).AddTo( this.disposables );
		}

		private void ScheduleNotifications( bool pausedOrQuitting ) {
			// Always clears first so resuming removes pending notifications and pausing replaces
			// them.
			this.ClearAllNotifications();

			if ( !pausedOrQuitting ) {
				return;
			}

			var experiment = this.game.Experiments
				.Where( e => e.Type == ExperimentModel.EType.Ad && e.Active.Value && e.Lifespan == ExperimentModel.ELifespan.Timed ).
				OrderByDescending( v => v.TimeRemaining.Value )
				.FirstOrDefault();

			if ( experiment == null ) {
				return;
			}

			var title = LocalizationService.Instance.TranslateToken( "notification.ad.end.title" );
			var body = LocalizationService.Instance.TranslateToken( "notification.ad.end.body" );

			// Uses the hash of the experiment id as the notification id.
			this.Schedule( title, body, TimeSpan.FromSeconds( experiment.TimeRemaining.Value ), experiment.Id.GetHashCode() );
		}

		public void Dispose() {
			this.disposables.Dispose();
		}

		public void ClearAllNotifications() {
			NotificationManager.CancelAll();
		}

		public void Schedule( string title, string body, TimeSpan delay, int id ) {
			// Capitalizes the first letter; an empty title throws here.
			title = Char.ToUpper( title[ 0 ] ) + title.Substring( 1 );

			var parameters = new NotificationParams {
				Id = id,
				Delay = delay,
				Title = title,
				Message = body,
				Ticker = title,
				Sound = true,
				Vibrate = true,
				Light = true,
				SmallIcon = NotificationIcon.Bell,
				SmallIconColor = new Color( 0, 0.5f, 0 ),
				LargeIcon = "app_icon"
			};

			NotificationManager.SendCustom( parameters );
		}
	}
}
