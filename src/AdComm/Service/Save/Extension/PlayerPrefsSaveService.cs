/*
 * Local save extension that writes the Base64-encoded game model and the three volume settings to
 * Unity PlayerPrefs and flushes them synchronously. Wipe deletes only the gameModel key, leaves
 * the volume settings in place, and returns an already-completed observable.
 */
using System;
using UniRx;
using Platforms;
using Platforms.Logger;
using Adic;

namespace AdComm.Service.Save.Extension {
    public class PlayerPrefsSaveService : ISaveServiceExtension {
        [Inject]
        private GameModel model;

        public SaveService.SaveLocation SaveLocation {
            get { return SaveService.SaveLocation.Local; }
        }

        public bool EnabledForPlatform(PlatformType platformType) {
            return true;
        }

        public void Initialize(SaveService saveService, Logger logger) {}

        public void Save(byte[] data, Action onFlushComplete) {
            UnityEngine.PlayerPrefs.SetFloat("masterVolume", model.MasterVolume.Value);
            UnityEngine.PlayerPrefs.SetFloat("musicVolume", model.MusicVolume.Value);
            UnityEngine.PlayerPrefs.SetFloat("sfxVolume", model.SfxVolume.Value);

            UnityEngine.PlayerPrefs.SetString("gameModel", Convert.ToBase64String(data));
            // PlayerPrefs.Save writes the keys to disk before the flush callback runs, so
            // completion follows the write.
            UnityEngine.PlayerPrefs.Save();

            // Called synchronously, so SaveService's observer for this extension completes inside
            // the same subscribe call.
            onFlushComplete();
        }

        public IObservable<Unit> Wipe() {
            // The key is deleted as soon as Wipe is called, before anyone subscribes to the
            // returned observable.
            UnityEngine.PlayerPrefs.DeleteKey("gameModel");
            UnityEngine.PlayerPrefs.Save();

            return Observable.ReturnUnit();
        }
    }
}
