/*
 * Bootstraps and runs the game session: Init wires the injected model into the gameplay services,
 * replays time spent offline, then sets up saving, quit handling, the rating prompt and the
 * PlayFab inventory pass before publishing GameStartedEvent. Broker subscriptions made in
 * WireBrokers turn generator, autoclicker, capsule, medal and purchase events into model changes
 * or modals. A three-state quitting field links the quit handler, SaveAndQuit and SaveAndFlush, so
 * a quit is first cancelled, then the game saves and quits again. Every subscription goes into one
 * CompositeDisposable that Dispose releases.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Adic;
using Platforms;
using Platforms.Logger;
using AdComm;
using AdComm.Analytic;
using AdComm.Command;
using AdComm.JsonData;
using UniRx;
using UnityEngine;
using AdComm.Service.Achievement;
using AdComm.Service.Save;

namespace AdComm {
    public partial class GameController : IUpdatable, IDisposable {

        #region Constants
        /// <summary>
        /// Seconds between the periodic SaveAndFlush calls set up in Init.
        /// </summary>
        private const float SAVE_INTERVAL = 60;
        /// <summary>
        /// Flag key that is set once the RevokeInventory cloud script succeeds; while it is off,
        /// Init runs that script instead of consuming the login inventory.
        /// </summary>
        private const string OLD_INVENTORY_CONSUMED_FLAG = "old.inventory.consumed";
        private const string REVOKE_INVENTORY_CLOUDSCRIPT = "RevokeInventory";
        #endregion


        /// <summary>
        /// Offline summary published at the end of Init: OfflineTime is LoadTime minus SaveTime,
        /// and OfflineEarnings is the Comrade gain from replaying that time. Both are zero when no
        /// earlier save applies.
        /// </summary>
        public struct GameStartedEvent {
            public TimeSpan OfflineTime;
            public double OfflineEarnings;

            public override string ToString() {
                return string.Format("GameStartedEvent OfflineTime=[{0}], OfflineEarnings=[{1}]", OfflineTime, OfflineEarnings);
            }

        }

        #region Injected Services
        // all services need to be injected as instance fields
        // in order to control their creation lifecycle
        // services can create services
        // please define any new services by creating an interface
        // and using an instance variable to hold the implementation

        [Inject]
        public Adic.Container.IInjectionContainer Container;


        [Inject]
        public ICommandDispatcher Dispatcher;

		[Inject]
		public GameModel Model;

		[Inject]
		public StatisticService Stat;

        [Inject]
        public PlatformAccount PlatformAccount;

		[Inject]
		public IPlatformStore PlatformStore;

		[Inject]
		public List<PrestigeTierModel> PrestigeTierModels;

		[Inject]
		public List<MedalRewardModel> MedalRewardModels;

		[Inject]
		public AchievementService AchievementService;

		[Inject]
		public IAnalyticService[] AnalyticService;

		[Inject]
		public IConditionService ConditionService;

		[Inject]
		public TriggerService TriggerService;

		[Inject]
		public ICapsuleDropService CapsuleDropService;

		[Inject]
		public DataService DataService;

		[Inject]
		public ExperimentRunnerService ExperimentRunnerService;

		[Inject]
		public ExperimentAvailabilityService ExperimentAvailabilityService;

		[Inject]
        public GeneratorRunnerService GeneratorRunnerService;

        [Inject]
        public NewsService NewsService;

		[Inject]
		public MedalService MedalService;

		[Inject]
		public SaveService SaveService;

        [Inject]
        public TimerService TimerService;

        [Inject]
        public UnlockService UnlockService;

        [Inject]
        public LocalizationService LocalizationService;

        [Inject]
        public NavigationService NavigationService;

		[Inject]
		public PrestigeService PrestigeService;

		[Inject]
		public SegmentService SegmentService;

		[Inject]
		public AdResetService AdResetService;

		[Inject]
		public StoreItemService StoreItemService;

        [Inject]
        public NotificationService NotificationService;
        #endregion

        #region Tokens
        [Inject]
		public InitializeGameModelCommand InitializeGameModel;

        [Inject]
        public LocalizeGameDataCommand localizeGameData;

        /// <summary>
        /// Built in Init from DataService.ExternalData, so it is null until Init runs.
        /// </summary>
        public ExternalDataToGameModelCommand externalDataToGameModel;

        /// <summary>
        /// Built in Init and used by the serializer callback handed to SaveService.
        /// </summary>
        public GameModelToByteArrayCommand gameModelToByteArray;
        #endregion

		#region Handlers

		[Inject]
		private ICommandHandler<ConsumePlayFabInventoryAndGrantRewardsCommand> consumeInventoryCommandHandler;

		#endregion

		/// <summary>
		/// Buffer size 1, so a late subscriber still receives the last resource group announced by
		/// a CurrencyChangedEvent.
		/// </summary>
		public readonly ReplaySubject<string> CurrentResourceGroup = new ReplaySubject<string>(1);
	    /// <summary>
	    /// Quit progress: NA until a quit starts, Saving while SaveAndQuit's save runs, and Done
	    /// once that save finishes so the next quit request is allowed through.
	    /// </summary>
	    private EQuittingState quitting = EQuittingState.NA;
        private Platforms.Logger.Logger logger;
        private FTUEController ftueController;
        private CompositeDisposable disposables = new CompositeDisposable();

        #region Initialization

        public void Init()
        {
            logger = Platforms.Logger.Logger.GetLogger(this);

            logger.Debug("Initializing...");

            // this kicks off the data retrieval
            DataService.Init(()=> { }, (error) => { });


            // OnLocalizationChanged is also called once directly near the end of Init.
            disposables.Add(LocalizationService.LocalizationChangedFirst.Subscribe(OnLocalizationChanged));

            // The model is initialized before any service below is wired to its collections.
            InitializeGameModel.Execute(Model);

            //Tie up most of the services
            ExperimentRunnerService.WireGenerators(Model.Generators);
            ExperimentRunnerService.WireResources(Model.Resources);

			ExperimentAvailabilityService.WireExperiments(Model.Experiments);

            Stat.Init();

            //Set up external data
			externalDataToGameModel = new ExternalDataToGameModelCommand(DataService.ExternalData, Model, ExperimentRunnerService);
            // Depends on DataService.ExternalData and ExperimentRunnerService, so it runs after
            // their setup.
            externalDataToGameModel.Execute();

            ConditionService.WireData(Model, DataService.ExternalData, ExperimentRunnerService.ActiveExperimentsMap);

			TriggerService.WireData (Model, StoreItemService, MedalService);


            foreach (var gen in Model.Generators) {
                GeneratorRunnerService.WireGenerator(gen);
            }

            foreach (var capsule in Model.Capsules.Values) {
                CapsuleDropService.WireCapsule(capsule);
            }

            AchievementService.WireData(Model.Medals);
            UnlockService.WireData(Model.Unlocks);
			MedalService.WireData (Model.Medals, MedalRewardModels);
			PrestigeService.WireData (PrestigeTierModels, Model.PrestigeTier, MedalService.ClaimedCount);
			SegmentService.WireData (Model, PrestigeService, DataService);
			AdResetService.WireData(Model.Ads);
			NewsService.WireData ();
			StoreItemService.WireData ();
            NotificationService.Init();
            // Broker subscriptions are made before the offline replay below, so any events raised
            // during that replay already have handlers.
            WireBrokers();

            TimeSpan offlineTime = TimeSpan.Zero;
            double offlineEarnings = 0;

            // A SaveTime of zero ticks means there is no earlier save; offline time is replayed
            // only when the load is later than the save.
            if (Model.SaveTime.UtcTicks > 0 && Model.LoadTime > Model.SaveTime) {
                offlineTime = Model.LoadTime - Model.SaveTime;
                
                var comradesProp = Model.Resources[Resources.Get("Comrade")];
                // Comrade count before the replay. Only a rise counts as offline earnings; a drop
                // leaves the value at zero.
                var startComrades = comradesProp.Value;

                // Expiration times are read from ExperimentRunnerService before any time is added,
                // so the split reflects the state at load.
                ProcessOfflinePeriods(CalculateOfflinePeriods(offlineTime, ExperimentRunnerService.ExpirationTimes()));

                if (comradesProp.Value > startComrades) {
                    offlineEarnings = comradesProp.Value - startComrades;
                }
            }

			// The prompt is armed only if the player has not rated and has not chosen never to be
			// asked.
			if (Model.Flags.TryGetValue (RateModal.RATED_FLAG_KEY, GameModel.FLAG_OFF) == GameModel.FLAG_OFF &&
			    Model.Flags.TryGetValue(RateModal.NEVER_RATE_FLAG_KEY, GameModel.FLAG_OFF) != GameModel.FLAG_ON)
			{
				var rateConditions = new ConditionModel [] { 
					new ConditionModel { 
						ConditionType = ConditionModel.EConditionType.Delay, 
						Threshold = 120
					}, 
					new ConditionModel { 
						ConditionType = ConditionModel.EConditionType.Statistic, 
						ConditionId = "Game.Sessions.Total",
						Threshold = 5 
					},
				};

				// Each emission of the condition monitor opens the rate modal; the subscription
				// lasts until Dispose.
				disposables.Add (ConditionService.MonitorConditions (rateConditions).Subscribe (_ => {
					NavigationService.CreateModal ("Prefabs/Modals/RateModal");
				}));
			}

            disposables.Add(Observable.Interval(TimeSpan.FromSeconds(SAVE_INTERVAL)).Subscribe((_) => SaveAndFlush() ));

            disposables.Add(MainThreadDispatcher.OnApplicationQuitAsObservable().Subscribe(_ => {

                logger.Debug("OnApplicationQuit triggered, this.quitting=[{0}], IsSaving=[{1}]", this.quitting, SaveService.IsSaving);

                AdComm.Command.HardResetEvent hardReset = new AdComm.Command.HardResetEvent ();
                // Subscribing and disposing at once captures a HardResetEvent only if the broker
                // delivers one during Subscribe; otherwise hardReset keeps its default.
                ReplayBroker.Default.Receive<AdComm.Command.HardResetEvent>().Subscribe(evt => hardReset = evt).Dispose();

                if (hardReset.ResetType != AdComm.Command.HardResetEvent.EType.NA) { // NA is the event's "no reset" value, called EResetType.None here before
                    logger.Debug("OnApplicationQuit triggered by hard reset, not saving...");
                    return;
                }

                // Any quit before the save is Done is cancelled. SaveAndQuit's callback sets Done
                // and calls Application.Quit again, and that call then passes through.
                if (this.quitting != EQuittingState.Done) {
                    // Cancel this quit, we're going to save then wait to finish
                    Application.CancelQuit();
                }

                switch (this.quitting) {
                    // A save for quitting is already running, so repeated quit requests do
                    // nothing.
                    case EQuittingState.Saving:
                        return;
                    // First quit request: the clock stops so the model no longer advances, a
                    // loading modal covers the screen, and the final save begins.
                    case EQuittingState.NA:
                        this.TimerService.StopClock();
                        this.NavigationService.CreateModal("Prefabs/Modals/LoadingModal");
                        SaveAndQuit();
                        break;
                }
            }));

            // Only send the OnGoingInBackground if this is not the first Start/Unpause after login
            disposables.Add(MainThreadDispatcher.OnApplicationPauseAsObservable()
                .Merge(MainThreadDispatcher.OnApplicationFocusAsObservable().Select(v => !v))
                .DistinctUntilChanged()
                .Where(v => v).Subscribe(OnGoingToBackground));

            // Serializer for SaveService. Each save run increments SaveVersion and stamps SaveTime
            // before serializing.
            gameModelToByteArray = new GameModelToByteArrayCommand(Model, ExperimentRunnerService.ActiveExperimentsList);
            SaveService.WireData(() => {
                ++Model.SaveVersion;
                // SaveTime is LoadTime plus the seconds since startup: 90.5 s into the session it
                // is LoadTime plus 90.5 s. The next load measures offline time from this value.
                Model.SaveTime = Model.LoadTime.AddSeconds(Time.time);
                return gameModelToByteArray.Execute();
            });

            TimerService.StartClock();
            // Applies the current localization now, independent of the subscription above.
            OnLocalizationChanged(LocalizationService);

            logger.Debug("Initialization complete.");

            var ftueControllerSceneObject = GameObject.FindGameObjectWithTag("FTUEController");
            // The FTUE controller is optional; Update checks for null before using it.
            if (ftueControllerSceneObject != null)
            {
                this.ftueController = ftueControllerSceneObject.GetComponent<FTUEController>();
            }

            if (PlatformAccount.IsLoggedIn)
            {
                // The login inventory is not consumed until the revoke script has succeeded. Once
                // its callback sets the flag, later sessions take the else path.
                if (Model.Flags.TryGetValue(OLD_INVENTORY_CONSUMED_FLAG, GameModel.FLAG_OFF) == GameModel.FLAG_OFF)
                {
                    PlatformAccount.PlayFab.ExecuteCloudScript(REVOKE_INVENTORY_CLOUDSCRIPT, _ =>
                    {
                        Model.Flags[OLD_INVENTORY_CONSUMED_FLAG] = GameModel.FLAG_ON;
                    });
                }
                else
                {
                    // Uses the inventory from the login result instead of fetching it again, and
                    // grants no virtual currency. A save is forced only when at least one item was
                    // consumed.
                    consumeInventoryCommandHandler.Handle(new ConsumePlayFabInventoryAndGrantRewardsCommand
                    {
                        UseThisInventoryInsteadOfRetrievingFromPlayFab = PlatformAccount.LastLoginResult.InfoResultPayload.UserInventory,
                        DoNotGrantVirtualCurrency = true,
                        OnItemConsumed = (itemsConsumed) =>
                        {
                            if (itemsConsumed != null)
                            {
                                if (itemsConsumed.Count > 0)
                                {
                                    SaveAndFlush();
                                }
                            }
                        },
                    });
                }
            }


            // Published last, after the offline processing, so the event carries the replay
            // results.
            ReplayBroker.Default.Publish(new GameStartedEvent() {
                OfflineTime = offlineTime,
                OfflineEarnings = offlineEarnings,
            });
			
		}

		/// <summary>
		/// Splits offline time at each pending expiration that falls below the offline total. Each
		/// split gives a period ending 1 ms before the expiration, then a separate 1 ms period; the
		/// remainder follows, and the periods add back up to offlineTime. Expirations are on the
		/// same seconds scale as offlineTime and are taken in list order. With no usable
		/// expirations the result is the whole span; with zero offline time it is empty.
		/// </summary>
		public List<TimeSpan> CalculateOfflinePeriods(TimeSpan offlineTime, List<float> pendingExpirations){
			//Given the amount of Offline Time, we group the time in terms of the seconds required to complete
			//each experiment in the Pending Expiration List.  
			List<TimeSpan> experimentRuntimesList = new List<TimeSpan>();


            double secondsOffline = offlineTime.TotalSeconds;
            double secondsInOffline = 0;

            //Determines the amount of time between experiment limits, will add this 1 milisecond buffer after finding an experiment expiration
            TimeSpan timeBuffer = new TimeSpan(0, 0, 0, 0, 1);

			for (int i = 0; i < pendingExpirations.Count; i++)
            {
				// Stops once the processed expirations have reached the offline total.
				if (secondsInOffline >= secondsOffline){
					break;
				}
				var futureExpiringExperiment = pendingExpirations[i];
				//Only processed pending expirations that finish in less time than time spent offline
	            if (futureExpiringExperiment < secondsOffline)
	            {
					// Example: 100 s offline with expirations at 30 and 70 adds 29.999 s and 1 ms,
					// then 39.999 s and 1 ms, leaving 30 s for the remainder.
					experimentRuntimesList.Add (TimeSpan.FromSeconds (futureExpiringExperiment - secondsInOffline).Subtract(timeBuffer));
					experimentRuntimesList.Add (timeBuffer);
					secondsInOffline = futureExpiringExperiment;
	            }
            }
			//Add the last leftover time to experimentRuntimesList
			if(secondsOffline > secondsInOffline){
				experimentRuntimesList.Add (TimeSpan.FromSeconds(secondsOffline - secondsInOffline));
			}
			return experimentRuntimesList;
        }

		/// <summary>
		/// Feeds each period to TimerService.AddTimeToAll in order, so time advances in the steps
		/// that CalculateOfflinePeriods chose.
		/// </summary>
		private void ProcessOfflinePeriods(List<TimeSpan> periods){
			for (int i = 0; i < periods.Count; i++) {
				TimerService.AddTimeToAll (periods [i]);
			}
		}

		private void WireBrokers() {
			// keep track of the current resource group
			disposables.Add( ReplayBroker.Default.Receive<CurrencyViewModel.CurrencyChangedEvent>().Subscribe(v => CurrentResourceGroup.OnNext(v.ResourceGroup)) );

            // when a generator is complete, add its yield to the generated resource
            disposables.Add(MessageBroker.Default.Receive<GeneratorRunnerService.GeneratorCompleteEvent>().Subscribe(v =>
            {
                // The generator's total yield goes to the resource named by its Generate.Resource.
                Model.Resources[v.Generator.Generate.Resource].Value += v.TotalYield;
            }));

            disposables.Add( MessageBroker.Default.Receive<ExperimentRunnerService.AutoclickerCompleteEvent>().Subscribe(OnAutoclickerComplete) );
            disposables.Add( MessageBroker.Default.Receive<CapsuleDropService.DropEvent>().Subscribe(evt => DataService.AddOrUpdateItemInstance(evt.Item)) );
            
            disposables.Add( MessageBroker.Default.Receive<MedalService.ClaimEvent>().Subscribe(ev => {
                NavigationService.CreateModal<ScienceCelebrationModal>("Prefabs/Modals/ScienceCelebrationModal").Setup(ev.Reward, ev.ValueAddedToPiggyBank);
            }));

            // Only gold, science and bundle purchases pass. Each bundled currency is added to
            // DataService, with its amount cast to int.
            disposables.Add(PlatformStore.OnPurchaseSuccess
                .Where(evt => evt.Item.CatalogItem.ItemClass == "VirtualCurrencyGold" ||
                       evt.Item.CatalogItem.ItemClass == "VirtualCurrencyScience" ||
                       evt.Item.CatalogItem.ItemClass == "VirtualCurrencyBundle")
                .SelectMany(evt => evt.Item.CatalogItem.Bundle.BundledVirtualCurrencies)
                .Subscribe((item) => DataService.AddOrUpdateVirtualCurrency(item.Key, (int)item.Value)));

            // rebroadcast for resource production meters and resource events
            foreach (var resource in Model.Resources) {
                // Per-iteration copy captured by the lambda below.
                var resource1 = resource;
                // Pairwise emits from the second value onward and publishes the change: a move
                // from 10 to 15 publishes +5.
                disposables.Add(resource.Value.Pairwise().Subscribe(val => {
                    MessageBroker.Default.Publish(new Resources.ResourceUpdateEvent(resource1.Key, val.Current - val.Previous));
                }));
            }
        }

        /// <summary>
        /// Each listed resource gains its generator's current yield times Qty, so yield 5 with Qty
        /// 3 adds 15. The resource must be a key in both Resources and GeneratorMap.
        /// </summary>
        private void OnAutoclickerComplete(ExperimentRunnerService.AutoclickerCompleteEvent evt) {
            for (int n = 0; n < evt.Resources.Length; n++) {
                var resource = evt.Resources[n];
                Model.Resources[resource].Value += Model.GeneratorMap[resource].YieldAmount.Value * evt.Qty;
            }
        }


        #endregion

        #region Lifecycle

        public void Dispose() {
            // GeneratorRunnerService is released before the subscriptions.
            if (GeneratorRunnerService != null) {
                GeneratorRunnerService.Dispose();
            }
            disposables.Dispose();

        }

        /// <summary>
        /// This fires every 60 seconds to push dirty model data to the save service
        /// </summary>
        public void SaveAndFlush() {
            // Periodic and item-consumed saves are skipped once a quit has started, leaving the
            // final save to SaveAndQuit.
            if (quitting != EQuittingState.NA) {
                return;
            }

            // No completion callback; saves to every location.
            SaveService.Save(null, SaveService.SaveLocation.All);
        }

        public void SaveAndQuit() {

            logger.Debug("SaveAndQuit triggered, this.quitting=[{0}], IsSaving=[{1}]", this.quitting, SaveService.IsSaving);
            // Set before the save starts, so SaveAndFlush and the quit handler see it at once.
            this.quitting = EQuittingState.Saving;

            // The callback sets Done, announces GameShutdownEvent and quits; the quit handler then
            // no longer cancels.
            SaveService.Save(() => {
                this.quitting = EQuittingState.Done;
                MessageBroker.Default.Publish(new GameShutdownEvent());

                logger.Debug("SaveAndQuit Save triggered, this.quitting=[{0}], IsSaving=[{1}]", this.quitting, SaveService.IsSaving);

                Application.Quit();
            }, SaveService.SaveLocation.All);
        }

        #endregion

        #region IUpdatable
        /// <summary>
        /// Handles Escape on non-Android platforms. Each press runs only the first action that
        /// applies: advance the tutorial, close a modal, close a window, or else ask to quit.
        /// </summary>
        public void Update() {
			// This is to handle QuestionModal's close button to prompt the player for quit, not the back button physical key like in mobile devices
            if (Input.GetKeyDown (KeyCode.Escape) && Application.platform != RuntimePlatform.Android) {

				if(ftueController != null && ftueController.TutorialIsRunning)
                {
					ftueController.AdvanceTutorial ();
					return;
				}

                if (NavigationService.ModalsOpen) {
                    NavigationService.CloseModal ();
					return;
                }

                if (NavigationService.WindowOpen) {
                    NavigationService.CloseWindow ();
					return;
                }

				var askModel = new QuestionModal.AskModel {
					YesButton = Translate("popup mobile.content.panel.img_background.btn_action.txt_close"), //Close
					NoButton = Translate("questionmodal.content.img_background.go_buttons.btn_no.txt_no"), //No
					CancelIsNo = true,
					Header = Translate("Leaving Game"), //Leaving Game
					Question = Translate("quit.confirmation"), //Are you sure you want to close the application?
				};

				// Yes calls Application.Quit, which reaches the quit handler set up in Init and
				// saves first.
				NavigationService.CreateModal<QuestionModal> ("Prefabs/Modals/QuestionModal", askModel)
                .OnClick.Where(v => v == QuestionModal.ClickedButton.Yes)
                .Subscribe(_ => Application.Quit() );
            }
            
        }
        #endregion

        #region Localization

        private string Translate(string token)
        {
            return LocalizationService.Instance.TranslateToken(token);
        }

        /// <summary>
        /// Re-localizes game data from DataService, the model and the store on each language
        /// change.
        /// </summary>
        private void OnLocalizationChanged(LocalizationService localization)
        {
            localizeGameData.Execute(localization, DataService, Model, PlatformStore);
        }

        #endregion

        #region Save Handlers

        /// <summary>
        /// Receives only true, from a pause or a focus loss. It saves to the local location only.
        /// </summary>
        private void OnGoingToBackground(bool inBackground) {

            logger.Debug("Game pausing, saving to local storage...");
            SaveService.Save(() => {
                logger.Trace("Local storage save complete.");
            }, SaveService.SaveLocation.Local);
        }

        #endregion

        private enum EQuittingState {
            NA,
            Saving,
            Done
        }
    }
}
