/*
 * Reports achievement progress to Google Play under the service key "GooglePlay". PostConstruct
 * gets the Google Play wrapper from the platform account. When the account has no Google Play
 * extension, the exception is logged outside the editor and googlePlay stays null. ReportProgress
 * then logs a warning and drops each report.
 */
using System;
using Adic;
using Platforms.Logger;
using UnityEngine;

namespace AdComm.Service.Achievement.Extension
{
	public class GooglePlayAchievementServiceExtension: IAchievementServiceExtension
	{
		[Inject]
		Platforms.PlatformAccount			account;

		Platforms.Logger.Logger				logger;

		Platforms.GooglePlayWrapper			googlePlay;

		[Inject]
		void PostConstruct()
		{
			this.logger = Platforms.Logger.Logger.GetLogger(this);

			try
			{
				googlePlay = account.GetExtension<Platforms.GooglePlayPlatformAccount>().GooglePlay;
			}
			catch(Platforms.PlatformAccount.UnknownPlatformAccountException e)
			{
				if(!UnityEngine.Application.isEditor)
				{
					logger.Exception(e);
				}
			}
		}

		public string ServiceKey
		{
			get
			{
				return "GooglePlay";
			}
		}

		public void ReportProgress(string achievementId, double progress)
		{
			if(googlePlay == null)
			{
				this.logger.Warning("Google Play not properly initialized, ignoring achievement [{0}] progress [{1}]", achievementId, progress);
				return;
			}

			// The completion callback ignores its result, so a failed report is not noticed here.
			googlePlay.ReportProgress(achievementId, progress, (b) => {});
		}
	}
}
