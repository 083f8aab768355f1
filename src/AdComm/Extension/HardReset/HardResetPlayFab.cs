/*
 * Hard-reset step that runs the HardReset cloud script on PlayFab when the client is logged in.
 * The returned observable completes on success or when not logged in. On failure, it errors with
 * the PlayFab error turned into an exception.
 */
using System;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;
using UniRx;
using Adic;

namespace AdComm.Extension.HardReset
{
	public class HardResetPlayFab : IHardResetExtension
	{
		[Inject]
		private Platforms.PlayFabWrapper playFab;

		private IObserver<Unit> observer;

		public bool EnabledForPlatform(Platforms.PlatformType platform)
		{
			return true;
		}

		public IObservable<Unit> Execute()
		{
			return Observable.Create<Unit>(observer =>
			{
				// The observer is kept in a field so the callbacks can signal it; each new
				// subscription replaces it.
				this.observer = observer;
				if(playFab.IsClientLoggedIn())
				{
					playFab.ExecuteCloudScript("HardReset", OnHardResetSuccess, OnHardResetFail);
				}
				else
				{
					this.observer.OnCompleted();
				}

				return Disposable.Empty;
			});
		}

		private void OnHardResetSuccess(ExecuteCloudScriptResult executeCloudScriptResult)
		{
			this.observer.OnCompleted();
		}

		void OnHardResetFail(PlayFabError error)
		{
			this.observer.OnError(Platforms.PlayFabExtensions.ToException(error));
		}
	}
}
