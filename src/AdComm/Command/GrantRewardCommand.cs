/*
 * Grants one RewardModel according to its type. Resources and virtual currency are added to the
 * model, crates are requested through GrantCapsuleCommand, experiments are wired to the experiment
 * runner and announced, and generator rewards raise a generator's output. The model and runner are
 * resolved from the container on the first Execute and then cached. onComplete runs after any
 * known type and onError only for an unknown one.
 */
namespace AdComm.Command
{
    using System;
    using Adic;
    using Adic.Container;
    using UniRx;
    
    public class GrantRewardCommand : Command
    {
        [Inject]
        private IInjectionContainer Container;
        private GameModel model;
        private ExperimentRunnerService experimentRunner;

        public override void Execute(params object[] parameters)
        {
            model = model ?? Container.Resolve<GameModel>();
            experimentRunner = experimentRunner ?? Container.Resolve<ExperimentRunnerService>();

            var reward = (RewardModel)parameters[0];
            // These are direct casts, so a second or third argument that is not an Action throws
            // InvalidCastException; a null argument is accepted.
            var onComplete = parameters.Length > 1 ? (Action)parameters[1] : null;
            var onError = parameters.Length > 2 ? (Action)parameters[2] : null;

            ProcessReward(reward, onComplete, onError);
        }

        private void ProcessReward(RewardModel reward, Action onComplete, Action onError)
        {
            switch (reward.Reward)
            {
                case RewardModel.RewardType.Resources:
                {
                    model.Resources[Resources.Get(reward.RewardId)].Value += reward.Value;
                    break;
                }
                case RewardModel.RewardType.Crate:
                {
                    // Only the id is passed on, so the crate drop finishes later and onComplete
                    // below runs before it.
                    dispatcher.Dispatch<GrantCapsuleCommand>(reward.RewardId);
                }
                    break;
                case RewardModel.RewardType.Experiment:
                {
                    var experiment = model.Experiments.Find(exp => exp.Id == reward.RewardId);

                    // An experiment id that is not in the model is skipped without error, yet
                    // onComplete still runs.
                    if (experiment != null)
                    {
                        experimentRunner.WireExperiment(experiment, Convert.ToInt32(reward.Value));
                        MessageBroker.Default.Publish(new ExperimentItemViewModel.ExperimentResearchedEvent { Experiment = experiment });
                    }
                }
                    break;
                case RewardModel.RewardType.GeneratorBaseOutput:
                {
                    // A generator whose resource id matches is expected; otherwise Find returns
                    // null and the next call throws NullReferenceException.
                    var generator = model.Generators.Find(g => g.ResourceType.Id == reward.RewardId);
                    generator.AddGenerationQty(reward.Value);
                }
                    break;
                case RewardModel.RewardType.VirtualCurrency:
                {
                    var resource = Resources.GetByCurrency(reward.RewardId);
                    
                    // A currency with no mapped resource comes back as Resources.None; it is
                    // ignored and still counts as complete.
                    if (resource != Resources.None)
                    {
                        model.Resources[resource].Value += reward.Value;
                    }

                    break;
                }
                default:
                    // Unknown reward types return early, so onComplete is not called for them.
                    if (onError != null) onError();
                    return;
            }
            
            if (onComplete != null) onComplete();
        }

    }
}
