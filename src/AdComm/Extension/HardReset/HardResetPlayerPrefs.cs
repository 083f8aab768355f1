/*
 * Hard-reset step that deletes the saved gameModel key from PlayerPrefs, saves, and returns a
 * completed unit signal on every platform.
 */
using System;
using UnityEngine;
using UniRx;
using Adic;

namespace AdComm.Extension.HardReset
{
	public class HardResetPlayerPrefs : IHardResetExtension
	{
		//HACK - hardcode the gameModel key for now
		public bool EnabledForPlatform(Platforms.PlatformType platform)
		{
			return true;
		}

		public IObservable<Unit> Execute()
		{
			PlayerPrefs.DeleteKey("gameModel");
			PlayerPrefs.Save();

			return Observable.ReturnUnit();
		}
	}
}
