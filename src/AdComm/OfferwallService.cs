/*
 * Forwards offerwall credits reported by the ad platform to GrantOfferwallRewardCommand, one
 * dispatch per emission. The subscription is made in PostConstruct, after injection, and released
 * by Dispose.
 */
namespace AdComm {
	using System;
	using Adic;
	using Platforms;
	using Platforms.Logger;
	using UniRx;
	using Logger = Platforms.Logger.Logger;

	public class OfferwallService : IDisposable {
		[Inject] private ICommandDispatcher commandDispatcher;

		[Inject] private PlatformAd ads;

		private Logger logger;

		private CompositeDisposable disposables = new CompositeDisposable();

		public OfferwallService() {
		}


		/// <summary>
		/// Runs after injection, since it needs both the ad platform and the dispatcher.
		/// </summary>
		[Inject] private void PostConstruct() {
			this.logger = Logger.GetLogger( this );
			this.logger.Debug( "Initializing..." );

			this.ads.OfferWallCreditsReceived.Subscribe( credits => {
				this.logger.Debug( "Offerwall credits received, dispatching command for [{0}] credits...", credits );
				this.commandDispatcher.Dispatch<Command.GrantOfferwallRewardCommand>(credits);
			} ).AddTo( this.disposables );

			this.logger.Debug( "Initialization complete." );
		}

		public void Dispose() {
			this.disposables.Dispose();
		}
	}
}
