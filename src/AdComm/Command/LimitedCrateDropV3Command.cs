/*
 * Requests a limited crate drop from a PlayFab cloud script, passing the capsule id, the data
 * version and whether the drop is free. A successful reply is parsed into a JsonRewards, and each
 * reward is granted through GrantRewardCommand. Only then does the caller's onSuccess receive the
 * same array. Both a script error and a failed call reach onError as an Exception.
 */
namespace AdComm.Command
{
    using System;
    using Adic;
    using PlayFab;
    using PlayFab.ClientModels;
    using PlayFab.Json;
    using Platforms;
    
    public class LimitedCrateDropV3Command : Command
    {
        public const string CLOUD_SCRIPT_FUNCTION = "LimitedCrateDropV3";
        
        [Inject] private PlayFabWrapper playFab;
        [Inject] private DataService data;
        [Inject(InjectionIdentifiers.Constants.DataVersion)] private string dataVersion;
        
        /// <summary>
        /// Params:
        /// string capsuleId
        /// bool isFree
        /// Action<RewardModel[]> onSuccess
        /// Action<Exception> onError
        /// </summary>
        public override void Execute(params object[] parameters)
        {
            // All four arguments are required and cast directly: fewer than four throws
            // IndexOutOfRangeException, and a wrong type throws InvalidCastException.
            var capsuleId = (string)parameters[0];
            var isFree = (bool)parameters[1];
            var onSuccess = (Action<RewardModel[]>)parameters[2];
            var onError = (Action<Exception>)parameters[3];
            
            // Rewards are granted in array order before onSuccess runs; an empty array grants
            // nothing and still calls onSuccess.
            Action<RewardModel[]> onSuccessWrapper = rewards =>
            {
                for (var i = 0; i < rewards.Length; i++)
                {
                    dispatcher.Dispatch<GrantRewardCommand>(rewards[i]);
                }
                
                onSuccess(rewards);
            };
            
            var request = new 
            {
                capsuleId = capsuleId,
                dataVersion = dataVersion,
                isFree = isFree
            };
            
            playFab.ExecuteCloudScript(CLOUD_SCRIPT_FUNCTION, request, result =>
            {
                if (result.Error != null)
                {
                    // Only the script error's Message is carried into the new Exception.
                    onError(new Exception(result.Error.Message));
                    return;
                }
                
                var capsuleResult = JsonWrapper.Instance
                        .DeserializeObject<JsonRewards>(result.FunctionResult.ToString(),
                                                        new CustomPocoJsonSerializerStrategy());
                
                onSuccessWrapper(capsuleResult.Rewards);
            }, e => onError(e.ToException()));

        }

        /// <summary>
        /// Holds the reward array parsed from the script's reply.
        /// </summary>
        internal class JsonRewards
        {
            public RewardModel[] Rewards;
        }
    }
}
