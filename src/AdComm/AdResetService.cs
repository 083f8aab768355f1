/*
 * Counts down a reset timer for each ad that has been viewed, and clears the ad's view counters
 * when the timer runs out. WireData watches each ad's CurrentViews. When views go from zero to
 * positive, the ad joins ActiveAdList and gets a countdown; when they fall back to zero, it is
 * reset and removed. PostConstruct subscribes to the injected standard timer, and each tick
 * subtracts the elapsed seconds from every active ad's TimeRemaining.
 */
using System;
using System.Collections.Generic;
using Adic;
using UniRx;
using PlayFab.ClientModels;
using PlayFab.Json;
using Platforms.Logger;

namespace AdComm
{
	public class AdResetService: IDisposable
	{	
		[Inject(TimerService.Timer.Standard)]
		IObservable<TimeSpan> timer;

		Platforms.Logger.Logger logger;

		public List<AdModel> ActiveAdList = new List<AdModel>(); 

		const float ONE_HOUR = (60 * 60);

		CompositeDisposable disposables = new CompositeDisposable();		

		[Inject]
		public void PostConstruct()
		{
			logger = Platforms.Logger.Logger.GetLogger(this);
			logger.Debug("Initializing...");

			this.timer
				.Select(ts => (float)(ts.TotalSeconds))
				.Subscribe(OnTick)
				.AddTo(disposables);

			logger.Debug("Initialization complete.");
		}

		public void Dispose()
		{
			disposables.Dispose();
		}

		public void WireData(List<AdModel> ads)
		{
			for(var i = 0; i < ads.Count; ++i)
			{
				WireData(ads[i]);
			}
		}

		public void WireData(AdModel ad)
		{
			// Mapping to "views > 0" and then DistinctUntilChanged means the handler fires only
			// when an ad crosses between zero and non-zero views, not on every view. For example,
			// views 0→1→2→3 produce one true.
			ad.CurrentViews
				.Select(v => (v > 0))
				.DistinctUntilChanged()
				.Subscribe(v => OnCurrentViewsChanged(ad, v));
		}

		void OnTick(float seconds)
		{
			// Iterates backwards because ResetAdViews removes the expired ad from ActiveAdList
			// inside this loop.
			for(var i = ActiveAdList.Count - 1; i >= 0; --i)
			{
				var ad = ActiveAdList[i];

				ad.TimeRemaining.Value -= seconds;

				if(ad.TimeRemaining.Value <= 0)
				{
				   ResetAdViews(ad);
				}
			}
		}

		void OnCurrentViewsChanged(AdModel ad, bool enableTimer)
		{
			if(enableTimer)
				EnableTimer(ad);
			else
				ResetAdViews(ad);
		}

		void EnableTimer(AdModel ad)
		{
			// The ad is tracked before the early return, so an ad that still has time left keeps
			// counting down from that value instead of getting a fresh period.
			this.ActiveAdList.Add(ad);

			if(ad.TimeRemaining.Value > 0)
				return;

			// Daily gives 86400 seconds. Hour multiplies ResetValue by 3600, so ResetValue 3 gives
			// 10800 seconds. Any other reset type leaves TimeRemaining at zero, so the next tick
			// resets the ad.
			switch(ad.ResetType)
			{
				case AdModel.EResetType.Daily:
					ad.TimeRemaining.Value = 24 * ONE_HOUR;
					break;

				case AdModel.EResetType.Hour:
					ad.TimeRemaining.Value = ONE_HOUR * ad.ResetValue;
					break;
			}
		}

		void ResetAdViews(AdModel ad)
		{
			ad.TimeRemaining.Value = 0;
			ad.CurrentViews.Value = 0;			
			ad.ViewsToLimit.Value = 0;			
			this.ActiveAdList.Remove(ad);
		}
	}
}
