/*
 * Asks a PlayFab cloud script for a crate drop for one capsule id. The PlayFabWrapper is resolved
 * from the container on first use and then cached; the request sends op "add", the capsule id and
 * the injected data version. Only a reply with no error and a non-null result runs the optional
 * callback and then publishes a DropEvent; every failure is only logged.
 */
namespace AdComm.Command
{
    using System;
    using Adic;
    using Adic.Container;
    using PlayFab.ClientModels;
    using Platforms;
    using UniRx;
    
    /// <summary>
    /// Calls a cloud script function to get a crate drop then publishes an event
    /// if the drop was successful. Calls an optional callback when command completes.
    /// </summary>
    public class GrantCapsuleCommand : Command
    {
        [Inject]
        public IInjectionContainer Container;

        private const string CLOUD_SCRIPT_FUNCTION = "LimitedCrateHandlerV4";

        private PlayFabWrapper playFab;
        private Platforms.Logger.Logger logger;

        [Inject(InjectionIdentifiers.Constants.DataVersion)]
        private string dataVersion;

        [Inject]
        private void PostConstruct()
        {
            logger = Platforms.Logger.Logger.GetLogger(this);
        }

        /// <param name="parameters">Expects capsuleId, optionally followed by an onComplete callback</param>
        public override void Execute(params object[] parameters)
        {
            var capsuleId = (string)parameters[0];
            // The as-cast yields null when a second argument is present but is not an Action, so
            // that argument is ignored instead of throwing.
            var onComplete = parameters.Length > 1 ? parameters[1] as Action : null;

            GetDropFromPlayFab(capsuleId, onComplete);
        }

        private void GetDropFromPlayFab(string capsuleId, Action onComplete)
        {
            playFab = playFab ?? Container.Resolve<PlayFabWrapper>();

            var request = new 
            {
                op = "add", 
                capsuleId = capsuleId,
                dataVersion = dataVersion
            };

            playFab.ExecuteCloudScript<ItemInstance>(CLOUD_SCRIPT_FUNCTION, request, response =>
                       {
                           // Each failure check returns before the callback and the event, so
                           // neither happens unless the script succeeded.
                           if (response.Error != null) { logger.Error("Error granting capsule: [{0}]", response.Error.StackTrace); return; }
                           if (response.FunctionResult == null) { logger.Error("Error granting capsule: [{0}]", "FunctionResult is null"); return; }
                           
                           // The callback runs before the event is published, so the caller is
                           // told before subscribers see the drop.
                           if(onComplete != null) onComplete();
                           
                           // If FunctionResult is not an ItemInstance, the as-cast gives a null
                           // Item, but the event is still published.
                           MessageBroker.Default.Publish<CapsuleDropService.DropEvent>(new CapsuleDropService.DropEvent { CapsuleId = capsuleId, Item = response.FunctionResult as ItemInstance  });
                       }, error =>
                       {
                           // Failures of the call itself arrive here and are logged the same way,
                           // with no callback.
                           logger.Error("Error granting capsule: [{0}]", error.ToString());

                       });
        }
    }
}
