/*
 * Routes a volume change by channel name into the game model's master, music or sfx volume; any
 * other name is ignored.
 */
using System;
using UnityEngine;
using Adic;
using UniRx;

namespace AdComm {
    public class SettingsViewModel : IDisposable {

		[Inject] public GameModel Model;

		public void OnVolumeChanged(string volume, float val) {
			switch(volume) {
				case "master":
				Model.MasterVolume.Value = val;
				break;
			    case "music":
				Model.MusicVolume.Value = val;
				break;
				case "sfx":
				Model.SfxVolume.Value = val;
				break;
			}
		}

		public void Dispose() {

		}
	}
}
