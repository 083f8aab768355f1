/*
 * Loads volume settings and a saved game model from Unity PlayerPrefs into the ExternalDataModel.
 * Go returns a deferred observable; on subscription every read happens synchronously, and then the
 * observable completes without emitting a value.
 */
using System;
using System.Linq;
using static AdComm.DataService;
using FlatBuffers;
using Platforms;
using UniRx;
using UnityEngine;

namespace AdComm.Extension.DataImport
{
    public class DataImportPlayerPrefs : IDataImportExtension
    {
        public bool EnabledForPlatform ( PlatformType platformType )
        {
            return true;
        }

        public int ExecutionOrder { get { return 11; } }

        public IObservable<Unit> Go ( ExternalDataModel currentModel )
        {
            return Observable.Create<Unit> ( observer =>
            {
                // Volume settings: load from player prefs first
                currentModel.Volumes["master"] = PlayerPrefs.GetFloat ( "masterVolume" , 1f );
                // Music defaults to 0 only when running in the editor. Master and sfx default to
                // 1.
                currentModel.Volumes["music"] = PlayerPrefs.GetFloat ( "musicVolume" , Application.isEditor ? 0f : 1f );
                currentModel.Volumes["sfx"] = PlayerPrefs.GetFloat ( "sfxVolume" , 1f );

                // An absent or empty gameModel key leaves the model as it is. Otherwise the base64
                // text is decoded and passed to the model as a FlatBuffers buffer, and malformed
                // base64 throws.
                var game = PlayerPrefs.GetString ( "gameModel" , string.Empty );
                if ( !string.IsNullOrEmpty ( game ) )
                {
                    var bytes = Convert.FromBase64String ( game );
                    var buffer = new ByteBuffer ( bytes );
                    currentModel.ConsumeByteBuffer ( buffer );
                }

                observer.OnCompleted ();

                return Disposable.Empty;
            } );
        }
    }
}
