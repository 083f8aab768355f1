/*
 * Resets a GameModel and fills it from the injected raw data tables. Resources get their starting
 * quantities first, because generator setup reads them. Generators are then built in resource
 * order and indexed by resource type. Ads, experiments, capsules, medals and unlocks are added as
 * copies of the raw entries.
 */
namespace AdComm.Command
{
    using System.Collections.Generic;
    using System.Linq;
    using Adic;
    using UniRx;
    
    public class InitializeGameModelCommand
    {
        [Inject] public List<CapsuleData> RawCrateDropData;
        [Inject] public List<GeneratorData> RawGeneratorData;
        [Inject] public List<UnlockModel> RawUnlockData;
        [Inject] public List<ExperimentModel> RawExperimentData;
        [Inject] public List<MedalModel> RawMedalData;
        [Inject] public List<AdModel> RawAdData;
        
        public void Execute(GameModel gameModel)
        {
            // Clearing first lets the model be initialised again.
            gameModel.Resources.Clear();
            gameModel.Generators.Clear();
            gameModel.GeneratorMap.Clear();
            gameModel.Capsules.Clear();
            gameModel.Stats.Clear();
            gameModel.Medals.Clear();
            gameModel.Unlocks.Clear();
            gameModel.Ads.Clear();
            gameModel.Experiments.Clear();
            
            for (int index = 0; index < Resources.ResourceList.Count; index++)
            {
                var res = Resources.ResourceList[index];
                // Each resource starts at its StartingQty in a fresh ReactiveProperty, so
                // subscribers to a previous property object do not see the new values.
                gameModel.Resources.Add(res, new ReactiveProperty<double>(res.StartingQty));
            }
            
            // Sorting by ResourceType.Order fixes the order of the Generators list, whatever order
            // the raw data came in.
            var gens = RawGeneratorData.OrderBy(v => v.ResourceType.Order).ToList();
            
            foreach (var gen in gens)
            {
                var genModel = GeneratorModel.FromData(gen);
                // For a non-manual generator, QtyOwned mirrors the resource's live amount, so a
                // change in that amount shows up as the owned count; a manual one always reports
                // 1.
                genModel.QtyOwned = ((genModel.GeneratorType != GeneratorData.Type.Manual) ? gameModel.Resources[genModel.ResourceType] : Observable.Return(1.0)).ToReadOnlyReactiveProperty();
                gameModel.Generators.Add(genModel);
                gameModel.GeneratorMap.Add(genModel.ResourceType, genModel);
            }

            for (int index = 0; index < RawAdData.Count; index++)
            {
                // Ads, experiments and medals are added as ShallowClone or ShallowCopy results
                // rather than the injected instances themselves.
                gameModel.Ads.Add(RawAdData[index].ShallowClone());
            }
            
            for (int index = 0; index < RawExperimentData.Count; index++)
            {
                gameModel.Experiments.Add(RawExperimentData[index].ShallowClone());
            }
            
            for (int index = 0; index < RawCrateDropData.Count; index++)
            {
                var capsuleModel = CapsuleModel.FromData(RawCrateDropData[index]);
                // Capsules are keyed by their data Id, which is the key the save writes for
                // crates.
                gameModel.Capsules.Add(capsuleModel.BaseData.Id, capsuleModel);
            }
            
            for (int index = 0; index < RawMedalData.Count; index++)
            {
                gameModel.Medals.Add(RawMedalData[index].ShallowCopy());
            }
            
            for (int index = 0; index < RawUnlockData.Count; index++)
            {
                // Unlocks with an empty UnlockConditions array are left out of the model.
                if (RawUnlockData[index].UnlockConditions.Length > 0)
                {
                    gameModel.Unlocks.Add(RawUnlockData[index].ShallowCopy());
                }
            }
        }
    }

}
