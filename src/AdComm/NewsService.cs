/*
 * Fetches up to 10 PlayFab title news items after each login and counts those newer than the
 * last-viewed time. LastViewedTimeStamp mirrors the game model's ViewedNewsTime: WireData seeds it
 * from the model and writes every change back with a zero offset. WireData must run after
 * injection for the login subscription to exist.
 */
namespace AdComm {
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using Platforms;
	using Platforms.Logger;
	using UniRx;
	using Logger = Platforms.Logger.Logger;

	public class NewsService {

		[Adic.Inject] private GameModel model;

		[Adic.Inject] private PlatformAccount platformAccount;

		[Adic.Inject] private PlayFabWrapper playFab;

		private Logger logger;

		public List< PlayFab.ClientModels.TitleNewsItem > NewsItems = new List< PlayFab.ClientModels.TitleNewsItem >();

		public ReactiveProperty< DateTime > LastViewedTimeStamp = new ReactiveProperty< DateTime >();

		private CompositeDisposable disposables = new CompositeDisposable();

		public NewsService() {
		}

		/// <summary>
		/// Each call adds another pair of subscriptions; the logger is created on first use.
		/// </summary>
		public void WireData() {
			if ( logger == null ) {
				logger = Logger.GetLogger( this );
			}

			this.LastViewedTimeStamp.Value = this.model.ViewedNewsTime.UtcDateTime;

			this.platformAccount.OnLogin.Subscribe( this.OnLoggedIn ).AddTo( this.disposables );


			this.LastViewedTimeStamp
				.Subscribe( x => {
					try {
						// The value is stored with a zero offset; if the constructor throws
						// ArgumentOutOfRangeException, the current UTC time is used instead.
						this.model.ViewedNewsTime = new DateTimeOffset( x, TimeSpan.Zero );
					}
					catch ( ArgumentOutOfRangeException ) {
						this.logger.Error( "Attempting to parse invalid date [{0}], defaulting to UtcNow.", x );
						this.model.ViewedNewsTime = DateTimeOffset.UtcNow;
					}
				} ).AddTo( this.disposables );
		}

		public int GetNewNewsCount() {
			// Only strictly newer items count, so an item stamped exactly at the last-viewed time
			// is not new.
			return this.NewsItems.Count( x => DateTime.Compare( x.Timestamp, this.LastViewedTimeStamp.Value ) > 0 );
		}

		private void OnLoggedIn( PlayFab.ClientModels.LoginResult result ) {
			// Errors are ignored, leaving NewsItems as it was.
			this.playFab.GetTitleNews( 10, this.OnReceivedNews, error => { } );
		}

		private void OnReceivedNews( PlayFab.ClientModels.GetTitleNewsResult news ) {
			// Replaces the list outright rather than merging.
			this.NewsItems = news.News;
			// Forced, as the time is unchanged: its subscribers recount the news that just came.
			this.LastViewedTimeStamp.SetValueAndForceNotify( this.model.ViewedNewsTime.UtcDateTime );
		}
	}
}
