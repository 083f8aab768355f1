/*
 * Remote save extension that stores the serialized game model as a Base64 string in PlayFab user
 * data under the key gameModel, and wipes it by running the HardReset cloud script. Save and Wipe
 * both skip the remote call when the client isn't logged in and report completion at once. This
 * keeps SaveService's combined save or wipe from waiting on a missing login.
 */
using Adic;
using PlayFab;
using PlayFab.ClientModels;
using Platforms;
using Platforms.Logger;
using System;
using UniRx;

namespace AdComm.Service.Save.Extension {
    public class PlayFabSaveService : ISaveServiceExtension {
        [Inject]
        private PlayFabWrapper playFab;

        public SaveService.SaveLocation SaveLocation {
            get { return SaveService.SaveLocation.Remote; }
        }

        public bool EnabledForPlatform(PlatformType platformType) {
            return true;
        }

        public void Initialize(SaveService saveService, Logger logger) {
        }

        public void Save(byte[] data, Action onFlushComplete) {
            if (!playFab.IsClientLoggedIn()) {
                onFlushComplete();
                return;
            }

            // The flush callback runs on success and on error alike, so a failed upload still lets
            // SaveService finish the save.
            playFab.UpdateUserData("gameModel", Convert.ToBase64String(data), _ => onFlushComplete(), _ => onFlushComplete());
        }

        public IObservable<Unit> Wipe() {
            return Observable.Create<Unit>(
                observer => {
                    if (playFab.IsClientLoggedIn()) {
                        playFab.ExecuteCloudScript(
                            "HardReset",
                            result => {
                                observer.OnNext(Unit.Default);
                                observer.OnCompleted();
                            },
                            error => observer.OnError(error.ToException())
                        );
                    } else {
                        observer.OnNext(Unit.Default);
                        observer.OnCompleted();
                    }

                    // Disposing the subscription does nothing here; a cloud script already sent
                    // keeps running.
                    return Disposable.Empty;
                }
            );
        }
    }
}
