/*
 * Fills an ExternalDataModel from the PlayFab login payload and two PlayFab calls, and checks the
 * minimum client version held by DataService. Go returns a deferred observable; subscribing stores
 * the observer and runs OnInitialized, which sets a count of six holds. Inventory, virtual
 * currency, user data, read-only data, server time and the data service each release one hold.
 * When the count reaches zero the observer completes without emitting a value. A PlayFab or
 * DataService error, or a client version that is too old, disposes the completion subscription and
 * shows a modal whose button quits the application.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Adic;
using AdComm.Command;
using static AdComm.DataService;
using FlatBuffers;
using Platforms;
using Platforms.Logger;
using PlayFab.ClientModels;
using UniRx;
using UnityEngine;
using Logger = Platforms.Logger.Logger;

namespace AdComm.Extension.DataImport
{
    public class DataImportPlayFab : IDataImportExtension, IDisposable
    {
        [Inject]
        private PlatformAccount platformAccount;

        [Inject]
        private NavigationService navService;

        [Inject]
        private HardResetExecuteCommand executeCommand;

        private ReactiveProperty<int> holds = new ReactiveProperty<int> ();
        private ExternalDataModel dataModel;
        private List<string> log = new List<string> ();
        private Logger logger;
        private CompositeDisposable disposables = new CompositeDisposable();
        private IObserver<Unit> observer;

        public DataImportPlayFab ()
        {
            logger = Logger.GetLogger ( this );
        }

        public int ExecutionOrder { get { return int.MaxValue - 1; } }

        public bool EnabledForPlatform ( PlatformType platformType )
        {
            return true;
        }

        /// <summary>
        /// Nothing runs until something subscribes. Each subscription reruns OnInitialized and
        /// replaces the stored observer, and disposing a subscription does nothing.
        /// </summary>
        public IObservable<Unit> Go ( ExternalDataModel dataModel )
        {
            this.dataModel = dataModel;

            return Observable.Create<Unit> ( observer =>
            {
                this.observer = observer;

                OnInitialized ();

                return Disposable.Empty;
            } );
        }

        public void Dispose()
        {
            disposables.Dispose();
        }

        private void OnInitialized ()
        {
            // The count is set to 6 before the subscription below because ReactiveProperty pushes
            // its current value to a new subscriber; subscribing at the default 0 would complete
            // at once. On the usual path the four synchronous Process calls bring it down to 2,
            // and ProcessTime and OnDataServiceInitialized release the last two.
            holds.Value = 6;
            holds.Where ( v => v == 0 )
                .Subscribe ( _ => OnComplete () )
                .AddTo ( disposables );

            // The last login result must already hold an InfoResultPayload, because these four
            // sections are read from it synchronously.
            var info = platformAccount.LastLoginResult.InfoResultPayload;

            ProcessInventory ( info.UserInventory );
            ProcessVirtualCurrency ( info.UserVirtualCurrency );
            ProcessUserData ( info.UserData );
            ProcessReadOnlyUserData ( info.UserReadOnlyData );
            // Both calls are asynchronous and any failure goes to OnPlayFabError. Player segments
            // release no hold, so completion can happen before the segments arrive.
            platformAccount.PlayFab.GetTime ( ProcessTime , OnPlayFabError );
            platformAccount.PlayFab.GetPlayerSegments ( ProcessPlayerSegments , OnPlayFabError );

            DataService.Instance.Init ( OnDataServiceInitialized , OnDataServiceError );
        }

        private void OnDataServiceInitialized()
        {
            var minimumVersion = DataService.Instance.MinimumClientVersion;
            // If the version is too old, this hold is never released and Lockout removes the
            // completion subscription, so Go's observable does not complete.
            if ( MeetsVersionRequirement ( minimumVersion ) )
            {
                holds.Value -= 1;
            }
            else
            {
                // The button's extra action opens a URL before the application quits.
                Lockout ( LocalizationService.Instance.TranslateToken ( "error.update.required.title" ) ,
                    LocalizationService.Instance.TranslateToken ( "error.update.required.body" ) ,
                    $"Game version [{Application.version}] is less than the required version [{minimumVersion}]" ,
                    LocalizationService.Instance.TranslateToken ( "error.update.required.action" ) ,
                    () => Application.OpenURL ( "https://play.google.com/store/apps/details?id=com.example.mobile.game&hl=en" ) );
            }
        }

        /// <summary>
        /// Runs once the hold count reaches zero. It logs the sorted entries on indented lines, or
        /// a single no-data marker when the list is empty, then completes Go's observable.
        /// </summary>
        private void OnComplete ()
        {
            if ( log.Count == 0 )
            {
                log.Add ( "[No data found]" );
            }

            log.Sort ();
            logger.Info ( "Results:\n    {0}" , string.Join ( "\n    " , log.ToArray () ) );
            observer.OnCompleted ();
        }

        /// <summary>
        /// Disposing the disposables removes the holds subscription, so OnComplete can no longer
        /// fire after a lockout. The modal's button runs onClick, if one is given, and then calls
        /// Application.Quit.
        /// </summary>
        private void Lockout ( string title , string message , string error , string buttonText , Action onClick = null )
        {
            logger.Error ( "Locking out, title=[{0}], error=[{1}]" , title , error );

            disposables.Dispose ();

            Action quit = () =>
            {
                if(onClick != null)
                    onClick();

                Application.Quit ();
            };

            navService.CreateModal ( "Prefabs/Modals/PopupModal" , title , message , buttonText , quit , true , false );
        }

        /// <summary>
        /// The player's PlayFab id is copied to the system clipboard, and the modal body is
        /// formatted with the PlayFab error code and that id.
        /// </summary>
        private void OnPlayFabError ( PlayFab.PlayFabError error )
        {
            var id = platformAccount.LastLoginResult.PlayFabId;
            GUIUtility.systemCopyBuffer = id;

            Lockout ( LocalizationService.Instance.TranslateToken ( "error.data.downloading.title" ) ,
                      string.Format ( LocalizationService.Instance.TranslateToken ( "error.data.downloading.specific.body" ) , error.Error , id ) ,
                      error.ErrorMessage ,
                      LocalizationService.Instance.TranslateToken ( "general.quit" ) ,
                      null );
        }

        /// <summary>
        /// This works like OnPlayFabError, but it also logs the exception, and the body is
        /// formatted with the id only.
        /// </summary>
        private void OnDataServiceError ( Exception exception )
        {
            logger.Exception ( exception );

            var id = platformAccount.LastLoginResult.PlayFabId;
            GUIUtility.systemCopyBuffer = id;

            Lockout ( LocalizationService.Instance.TranslateToken ( "error.data.downloading.title" ) ,
                      string.Format ( LocalizationService.Instance.TranslateToken ( "error.data.downloading.general.body" ) , id ) ,
                      exception.Message ,
                      LocalizationService.Instance.TranslateToken ( "general.quit" ) ,
                      null );
        }

        /// <summary>
        /// The list is stored as given, including null, and one hold is released.
        /// </summary>
        private void ProcessInventory ( List<ItemInstance> inventory )
        {
            dataModel.Inventory = inventory;
            holds.Value -= 1;
        }

        private void ProcessVirtualCurrency ( Dictionary<string , int> virtualCurrency )
        {
            dataModel.VirtualCurrency = virtualCurrency;
            holds.Value -= 1;
        }

        private void ProcessTime ( GetTimeResult time )
        {
            dataModel.LoadTime = time.Time;
            holds.Value -= 1;
        }

        /// <summary>
        /// The base64 gameModel value is decoded into a FlatBuffers ByteBuffer that the model
        /// reads. Malformed base64 makes Convert.FromBase64String throw before the hold is
        /// released.
        /// </summary>
        private void ProcessUserData ( Dictionary<string , UserDataRecord> data )
        {
            UserDataRecord record;
            // A missing or null user data set is allowed here, as in the read-only data below.
            if ( data != null && data.TryGetValue ( "gameModel" , out record ) )
            {
                var bytes = Convert.FromBase64String ( record.Value );
                var buffer = new ByteBuffer ( bytes );
                dataModel.ConsumeByteBuffer ( buffer );
            }

            holds.Value -= 1;
        }

        private void ProcessReadOnlyUserData ( Dictionary<string , UserDataRecord> data )
        {
            UserDataRecord record;
            // Boolean.Parse accepts only true or false, ignoring case and surrounding whitespace;
            // any other value throws, here and for the two flags below.
            if ( data != null && data.TryGetValue ( "hacks" , out record ) )
            {
                ReplayBroker
                    .Default
                    .Publish ( new HacksEvent
                    {
                        Enabled = Boolean.Parse ( record.Value ) ,
                    } );
            }

            UserDataRecord bypassRecord;
            // The bypass event is published only when the flag parses as true.
            if ( data != null && data.TryGetValue ( "bypassFTUE" , out bypassRecord ) &&
                 Boolean.Parse ( bypassRecord.Value ) )
            {
                ReplayBroker
                    .Default
                    .Publish ( new FTUEController.BypassFTUEEvent () );
            }

            UserDataRecord hardReset;
            // When hardReset is true, a confirmation modal is shown and this method's hold is not
            // released. Only the else branch releases it.
            if ( data != null && data.TryGetValue ( "hardReset" , out hardReset ) && Boolean.Parse ( hardReset.Value ) )
            {
                // These positional CreateModal arguments follow the same order as Lockout's call:
                // title, body, button text, button action, then two flags.
                object[] args =
                {
                    "Hard Reset",
                    "This will force reset all progress, and any gold you spent real-world money on will be returned.",
                    "Reset",
                    new Action(() =>
                    {
                        // The manual HardResetEvent is published before the reset command
                        // executes.
                        ReplayBroker.Default.Publish ( new HardResetEvent { ResetType = HardResetEvent.EType.Manual } );
                        executeCommand.Execute();
                    }),
                    false,
                    false,
                };

                navService.CreateModal ( "Prefabs/Modals/PopupModal" , args );
            }
            else
            {
                holds.Value -= 1;
            }
        }

        /// <summary>
        /// Stores the segment names, or an empty list when the result, its list or its count is
        /// empty. This method releases no hold.
        /// </summary>
        private void ProcessPlayerSegments ( GetPlayerSegmentsResult data )
        {
            if ( data == null || data.Segments == null || data.Segments.Count == 0 )
            {
                dataModel.PlayerSegments = new List<string> ( 0 );
            }
            else
            {
                dataModel.PlayerSegments = data.Segments.Select ( v => v.Name ).ToList ();
            }
        }

        /// <summary>
        /// An empty or null required version always passes. Otherwise both versions become integers
        /// and are compared numerically. For example, required 1.10.0 gives 11000 and current 1.9.5
        /// gives 10905, so the check fails.
        /// </summary>
        private bool MeetsVersionRequirement ( string version )
        {
            if ( string.IsNullOrEmpty ( version ) ) return true;

            var versionInt = GetVersionInt ( version );
            var currentInt = GetVersionInt ( Application.version );

            if ( currentInt >= versionInt ) return true;
            return false;
        }

        /// <summary>
        /// Missing parts count as 0 and parts past the third are ignored. For example, 2.1 gives
        /// the string 020100, which parses to 20100. A non-numeric part such as 3b makes
        /// Convert.ToInt32 throw a FormatException.
        /// </summary>
        private int GetVersionInt ( string version )
        {
            var parts = version.Split ( '.' );
            var major = Convert.ToInt32 ( parts.Length > 0 ? parts[0] : "0" );
            var minor = Convert.ToInt32 ( parts.Length > 1 ? parts[1] : "0" );
            var build = Convert.ToInt32 ( parts.Length > 2 ? parts[2] : "0" );

            var result = $"{major.ToString ( "D2" )}{minor.ToString ( "D2" )}{build.ToString ( "D2" )}";

            return Convert.ToInt32 ( result );
        }
    }
}
