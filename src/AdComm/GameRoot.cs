/*
 * Bootstraps the game's dependency injection once per run: the first GameRoot to wake becomes the
 * persistent instance and builds the container, and any later copy destroys itself.
 * SetupContainers registers the container extensions, then binds constants, the model, platform
 * objects, utilities, extensions, data lists, services and commands, then the controller, view
 * models, presenters and prefabs, logging each stage. Several bindings hand out objects that
 * already exist, such as DataService.Instance, LocalizationService.Instance and the platform
 * objects from Helper, instead of letting the container build them. Init applies the
 * application-wide frame rate and background settings.
 */
using System;
using System.Collections.Generic;
using Adic;
using Adic.Container;
using AdComm;
using AdComm.Analytic;
using AdComm.Extension.DataImport;
using AdComm.Extension.HardReset;
using AdComm.Extension.Statistic;
using AdComm.Service.Achievement;
using AdComm.Service.Achievement.Extension;
using AdComm.Service.Save;
using AdComm.Service.Save.Extension;
using UnityEngine;
using WelveFen;
using Platforms;
using Platforms.Logger;
using Logger = Platforms.Logger.Logger;

namespace AdComm {
  public class GameRoot : ContextRoot
  {
    /// <summary>
    /// Set by the first GameRoot to run Awake and never cleared here; while it is set, every later
    /// GameRoot treats itself as a duplicate.
    /// </summary>
    protected static GameRoot m_Instance;

    [SerializeField] private bool runInBackground = true;
    
    private IInjectionContainer container;
    private Logger logger;
    
    protected void Awake ( ) {
      // A second GameRoot removes itself, so only the first root and its container remain across
      // scene loads.
      if ( m_Instance != null ) {
        // The shared container list is copied and emptied before the destroy and then refilled.
        // Whatever the teardown of a ContextRoot does with that list, the entries registered by
        // the surviving root are put back.
        List<ContextRoot.InjectionContainerData> containersData = new List<ContextRoot.InjectionContainerData> ( ContextRoot.containersData );
        ContextRoot.containersData.Clear ( );
        DestroyImmediate ( gameObject );
        ContextRoot.containersData.AddRange ( containersData );
      }
      else {
        // Assigned only on the surviving instance and before base.Awake(), so it is ready for
        // SetupContainers and the Bind helpers, which all log through it.
        logger = Logger.GetLogger (this);
        if (!Application.isEditor) {
          BuildArtifact buildArtifact = BuildArtifact.Load();
          logger.Info ( "Running build [{0}] [{1}]", buildArtifact.version, buildArtifact.commit );
        }
        
        // The instance is claimed before base.Awake(). DontDestroyOnLoad then keeps it alive
        // across scene loads, so later GameRoots find it and destroy themselves.
        m_Instance = this;
        DontDestroyOnLoad ( gameObject );
        base.Awake();
      }
    }

    protected void Start(){
      // Only the root stored in m_Instance runs the base Start logic; a duplicate that gets here
      // is skipped.
      if ( m_Instance == this ) {
        base.Start();
		}
    }
    
    public override void SetupContainers() {
      logger.Debug ( "Setting up containers..." );
      container = AddContainer<InjectionContainer>();
      container
        .RegisterExtension<EventCallerContainerExtension>()
        .RegisterExtension<UnityBindingContainerExtension>()
        .RegisterExtension<CommanderContainerExtension> ( );

      BindConstants ( container );
      container.Bind<GameModel>().ToSingleton();

      BindPlatform ( container );
      BindUtility ( container );
      BindExtensions ( container );
      // BindData takes its lists straight from DataService.Instance, which is also the object that
      // BindServices binds as DataService.
      BindData ( container );
      BindServices ( container );
      RegisterCommands ( container );
      container.Bind<GameController>().ToSingleton();

      BindViewModels( container );
      BindPresenters( container );
      BindPrefabs ( container );
      
      container.Bind<PlayFabOnlineController> ( ).ToSingleton ( );

      // The language is set from the device's system language on the shared LocalizationService
      // instance, which is the same object BindServices binds.
      LocalizationService.Instance.SetLanguage( Application.systemLanguage );
      logger.Debug ( "Container setup complete..." );
    }

    private void BindPlatform ( IInjectionContainer container ) {
      logger.Debug ( "  binding platform..." );
      
      // These objects come from Helper rather than from the container, so the container hands out
      // whatever instances Helper returns.
      container
        .Bind<PlatformAccount>().To<PlatformAccount> ( Helper.GetPlatformAccount ( ) )
        .Bind<IPlatformStore>().To<IPlatformStore> ( Helper.GetPlatformStore ( ) )
        .Bind<PlatformAd>().To<PlatformAd>(Helper.GetPlatformAd())
        .Bind<PlayFabWrapper>().To<PlayFabWrapper> ( Helper.GetPlatformAccount ( ).PlayFab )
      ;
      
      // The standard login request asks PlayFab for account info, user data, inventory, read-only
      // data and virtual currency together, so all of these arrive with the login result.
      PlayFabWrapper wrapper = Helper.GetPlatformAccount ( ).PlayFab;
      wrapper.StandardLoginRequestParams = new PlayFab.ClientModels.GetPlayerCombinedInfoRequestParams ( ) {
        GetUserAccountInfo = true,
        GetUserData = true,
        GetUserInventory = true,
        GetUserReadOnlyData = true,
        GetUserVirtualCurrency = true,
      };
    }
    
    private void BindConstants(IInjectionContainer container) {
      logger.Debug ( "  binding constants..." );
      
      // Binds the text of the data-version Resources asset as a string under the DataVersion
      // identifier, and consumers must ask for that identifier. If the asset is missing,
      // Resources.Load returns null and reading text throws, which stops setup.
      container.Bind<string>().To<string> ( UnityEngine.Resources.Load<TextAsset> ( "data-version" ).text ).As ( InjectionIdentifiers.Constants.DataVersion );
    }
    
    private void BindUtility(IInjectionContainer container) {
      logger.Debug ( "  binding utilities..." );
      container.Bind<IRandomGenerator>().To<UnityRandomGenerator>();
    }

    private void BindExtensions(IInjectionContainer container) {
      logger.Debug ( "  binding extensions..." );
      // Each extension interface is bound by its own namespace name. Because the name is taken
      // through typeof, these bindings stay in step if the namespace is renamed.
      container.Bind<IDataImportExtension > ( ).ToNamespace ( typeof ( IDataImportExtension ).Namespace );
      container.Bind<IHardResetExtension > ( ).ToNamespace ( typeof ( IHardResetExtension ).Namespace );
      container.Bind<ISaveServiceExtension> ( ).ToNamespace ( typeof ( ISaveServiceExtension ).Namespace );
      container.Bind<IStatisticExtension > ( ).ToNamespace ( typeof ( IStatisticExtension ).Namespace );
      container.Bind<IAchievementServiceExtension> ( ).ToNamespace ( typeof ( IAchievementServiceExtension ).Namespace );
    }

    private void BindServices(IInjectionContainer container) {
      logger.Debug ( "  binding services..." );
      // One TimerService feeds both timer observables. Both share the type
      // UniRx.IObservable<TimeSpan>, so each is bound under its Timer value and must be requested
      // with that identifier.
      TimerService timerService = new TimerService ( );
       // DataService and LocalizationService are bound to their existing static Instance objects,
       // the other services are left for the container to build, and ICapsuleDropService resolves
       // to DisabledCapsuleDropService.
       container
        .Bind<SaveService>().ToSingleton()
        .Bind<TimerService>().To<TimerService> ( timerService )
        .Bind<UniRx.IObservable<TimeSpan>>().To<UniRx.IObservable<TimeSpan>> ( timerService.GetTimer ( TimerService.Timer.Standard ) ).As ( TimerService.Timer.Standard )
        .Bind<UniRx.IObservable<TimeSpan>>().To<UniRx.IObservable<TimeSpan>> ( timerService.GetTimer ( TimerService.Timer.Generator ) ).As ( TimerService.Timer.Generator )
        .Bind<AchievementService>().ToSingleton()
        .Bind<AdResetService>().ToSingleton()
        .Bind<IConditionService>().ToSingleton<ConditionService>()
        .Bind<TriggerService>().ToSingleton<TriggerService>()
        .Bind<ICapsuleDropService>().ToSingleton<DisabledCapsuleDropService>()
        .Bind<DataService>().To<DataService> ( DataService.Instance )
        .Bind<ExperimentRunnerService>().ToSingleton()
        .Bind<ExperimentAvailabilityService>().ToSingleton()
        .Bind<NavigationService>().ToSingleton()
        .Bind<GeneratorRunnerService>().ToSingleton()
        .Bind<NewsService>().ToSingleton()
        .Bind<IconService>().ToSingleton()
        .Bind<MedalService>().ToSingleton()
        .Bind<OfflineTimeService>().ToSingleton()
        .Bind<UnlockService>().ToSingleton()
        .Bind<OfferwallService>().ToSingleton()
        .Bind<StatisticService>().ToSingleton()
        .Bind<LocalizationService>().To<LocalizationService> ( LocalizationService.Instance )
        .Bind<PrestigeService>().ToSingleton()
        .Bind<SegmentService>().ToSingleton()
        .Bind<StoreItemService>().ToSingleton()
        .Bind<NotificationService>().ToSingleton()
      ;
      container.Bind<IAnalyticService>().ToNamespaceSingleton ( "AdComm.Analytic", true );  
    }

    private void RegisterCommands(IInjectionContainer container) {
      logger.Debug ( "  registering commands..." );
      // Commands are registered by the namespace string AdComm.Command, so this string must match
      // the namespace that the command classes are in.
      CommanderExtension.RegisterCommands ( container, "AdComm.Command" );
      container.Bind<ICommandHandler<AdComm.Command.ConsumePlayFabInventoryAndGrantRewardsCommand>>().To<AdComm.Command.ConsumePlayFabInventoryAndGrantRewardsCommandHandler>();
    }

    private void BindViewModels(IInjectionContainer container) {
      logger.Debug ( "  binding viewmodels..." );
      
      // The four toast view models all share ToastViewModel as their bound type, with one binding
      // for each toast kind.
      container
        .Bind<BuyModifierViewModel>().ToSelf()
        .Bind<CurrencyViewModel>().ToSelf()
        .Bind<ExperimentItemViewModel>().ToSelf()
        .Bind<GeneratorViewModel>().ToSelf()
        .Bind<ManualGeneratorViewModel>().ToSelf()
        .Bind<ToastViewModel>().To<MedalToastViewModel>()
        .Bind<ToastViewModel>().To<UnlockToastViewModel>()
        .Bind<ToastViewModel>().To<CapsuleToastViewModel>()
        .Bind<ToastViewModel>().To<GeneratorToastViewModel>()
      ;
    }
    
    private void BindPresenters ( IInjectionContainer container ) {
      logger.Debug ( "  binding presenters..." );

      container
        .Bind<PriceTagPresenter>().ToSingleton()
      ;
    }

    private void BindData(IInjectionContainer container) {
      logger.Debug ( "  binding data..." );
      container
        .Bind<List<CapsuleData>>().To<List<CapsuleData>>(DataService.Instance.Crates)
        .Bind<List<GeneratorData>>().To<List<GeneratorData>>(DataService.Instance.Generators)
        .Bind<List<TvModel>>().To<List<TvModel>>(DataService.Instance.Tvs)
        .Bind<List<UnlockModel>>().To<List<UnlockModel>>(DataService.Instance.Unlocks)
        .Bind<List<ExperimentModel>>().To<List<ExperimentModel>>(DataService.Instance.Experiments)
        .Bind<List<MedalModel>>().To<List<MedalModel>>(DataService.Instance.Medals)
        .Bind<List<AdModel>>().To<List<AdModel>>(DataService.Instance.Ads)
        .Bind<List<PrestigeTierModel>>().To<List<PrestigeTierModel>>(DataService.Instance.PrestigeTiers)
        .Bind<List<MedalRewardModel>>().To<List<MedalRewardModel>>(DataService.Instance.MedalRewards)
      ;
    }

    private void BindPrefabs(IInjectionContainer container) {
      logger.Debug ( "  binding prefabs..." );
      // Prefab paths are plain strings, so renaming or moving a prefab means updating its path
      // here.
      container
        .Bind<LoadingModal>().ToPrefab( "Prefabs/Modals/LoadingModal" )
        .Bind<QuestionModal>().ToPrefab( "Prefabs/Modals/QuestionModal" )
        .Bind<PopupModal>().ToPrefab( "Prefabs/Modals/PopupModal" )
        .Bind<PurchaseModal>().ToPrefab( "Prefabs/Modals/PurchaseModal" )
        .Bind<StorePromoModal>().ToPrefab( "Prefabs/Store/StorePromoModal" )
        .Bind<PropagandaCelebrationModal>().ToPrefab( "Prefabs/Modals/PropagandaCelebrationModal" )
        .Bind<ScienceCelebrationModal>().ToPrefab( "Prefabs/Modals/ScienceCelebrationModal" )
        .Bind<IndustryCelebrationModal>().ToPrefab( "Prefabs/Modals/IndustryCelebrationModal" )
        .Bind<RankUpCelebrationModal>().ToPrefab( "Prefabs/Modals/RankUpCelebrationModal" )
        .Bind<WelcomeBackModal>().ToPrefab( "Prefabs/Modals/WelcomeBackModal" )
        .Bind<RateModal>().ToPrefab( "Prefabs/Modals/RateModal" )
        .Bind<CrossPromoModal>().ToPrefab( "Prefabs/Modals/CrossPromoModal" )
        .Bind<KongregateModal>().ToPrefab( "Prefabs/Modals/KongregateModal" )
        .Bind<PrestigeAlertModal>().ToPrefab( "Prefabs/Modals/PrestigeAlertModal" )
        .Bind<ResourceParticlePresenter>().ToPrefab( "Prefabs/ResourceParticleGenerator" )
      ;
    }

    public override void Init()
    {
      // In the editor the serialized runInBackground flag decides. In any player build the
      // expression is always true, so the game keeps running when it loses focus.
      Application.runInBackground = !Application.isEditor || runInBackground;   
      Application.targetFrameRate = 60;
    }
  }   
}
