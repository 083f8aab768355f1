/*
 * Sends earned offerwall credits to a PlayFab cloud script and grants whatever reward the script
 * returns. The PlayFabWrapper is resolved lazily and cached. A successful reply is deserialised
 * into a RewardModel with the custom serializer strategy and dispatched to GrantRewardCommand.
 * Errors are only logged, so nothing is granted on failure.
 */
namespace AdComm.Command
{
    using Adic;
    using Adic.Container;
    using PlayFab;
    using PlayFab.ClientModels;
    using PlayFab.Json;
    using Platforms;
    
    public class GrantOfferwallRewardCommand : Command
    {
        [Inject]
        public IInjectionContainer Container;

        private const string CLOUD_SCRIPT_FUNCTION = "OfferwallReward";

        private PlayFabWrapper playFab;
        private Platforms.Logger.Logger logger;
        IJsonSerializerStrategy jsonSerializer = new CustomPocoJsonSerializerStrategy();

        [Inject]
        private void PostConstruct()
        {
            logger = Platforms.Logger.Logger.GetLogger(this);
        }

        public override void Execute(params object[] parameters)
        {
            // The unboxing cast needs exactly an int; a boxed long or any other type throws
            // InvalidCastException.
            var credits = (int)parameters[0];
            
            GrantOfferwallRewardFromPlayFab(credits);
        }

        private void GrantOfferwallRewardFromPlayFab(int credits)
        {
            playFab = playFab ?? Container.Resolve<PlayFabWrapper>();

            var request = new
            {
                credits = credits
            };

            playFab.ExecuteCloudScript(CLOUD_SCRIPT_FUNCTION, request, response =>
            {
                if (response.Error != null)
                {
                    logger.Error("Error processing offerwall reward: [{0}]", response.Error.StackTrace);
                    return;
                }
                if (response.FunctionResult == null)
                {
                    logger.Error("Error processing offerwall reward: [{0}]", "FunctionResult is null");
                    return;
                }

                // The text from ToString is parsed into a RewardModel, and that model's type and
                // id decide what GrantRewardCommand grants.
                var reward = JsonWrapper.Instance.DeserializeObject<RewardModel>(response.FunctionResult.ToString(), jsonSerializer);
                dispatcher.Dispatch<GrantRewardCommand>(reward);
            }, error =>
            {
                logger.Error("Error granting capsule: [{0}]", error.ToString());
            });
        }
    }
}
