/*
 * Forwards achievements from medals to platform achievement services. WireData stores the medals
 * and waits for the first game-started event. OnGameStarted then maps each extension by its
 * ServiceKey, subscribes to later medal unlocks, and reports achievements for medals already
 * Unlocked or Claimed. Medals unlocked in earlier sessions are therefore reported again at each
 * start.
 */
using System;
using System.Collections.Generic;
using Adic;
using Platforms;
using UniRx;

namespace AdComm.Service.Achievement
{
	public class AchievementService: IDisposable
	{
		[Inject]
		Extension.IAchievementServiceExtension[]	extensions;

		List<MedalModel>		medals;

		Dictionary<string, Extension.IAchievementServiceExtension>	extensionMap = new Dictionary<string, Extension.IAchievementServiceExtension>();

		CompositeDisposable		disposables = new CompositeDisposable();

		public void WireData(List<MedalModel> medals)
		{
			this.medals = medals;

			ReplayBroker.Default.Receive<GameController.GameStartedEvent>().Take(1).Subscribe(_ => OnGameStarted()).AddTo(disposables);
		}

		public void Dispose()
		{
			disposables.Dispose();
		}

		void OnGameStarted()
		{
			for(var i = 0; i < extensions.Length; ++i)
			{
				// Dictionary.Add throws if two extensions share a ServiceKey.
				extensionMap.Add(extensions[i].ServiceKey, extensions[i]);
			}

			MessageBroker.Default.Receive<MedalService.UnlockEvent>()
				.Where(evt => evt.Medal.Achievement != null)
				.Select(evt => evt.Medal.Achievement)
				.Subscribe(OnAchievement)
				.AddTo(disposables);

			for(var i = 0; i < medals.Count; ++i)
			{
				var medal = medals[i];

				if(medal.State == AwardState.Unlocked || medal.State == AwardState.Claimed)
				{
					if(medal.Achievement != null)
					{
						OnAchievement(medal.Achievement);
					}
				}
			}
		}
		
		/// <summary>
		/// Each entry maps a service key to that service's achievement id. Keys with no matching
		/// extension are skipped, and progress is always reported as 100.
		/// </summary>
		void OnAchievement(Dictionary<string, string> achievementMap)
		{
			foreach(var pair in achievementMap)
			{
				Extension.IAchievementServiceExtension	extension;

				if(this.extensionMap.TryGetValue(pair.Key, out extension))
				{
					extension.ReportProgress(pair.Value, 100);
				}
			}
		}
	}
}
