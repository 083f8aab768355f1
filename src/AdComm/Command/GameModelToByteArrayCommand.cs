/*
 * Serialises the live game model and the list of active experiments into one FlatBuffers save
 * blob. Execute first builds every nested vector and string through the ToFlatBuffer overloads,
 * each picked by the static type of the collection passed in. It then opens the SaveGameModel
 * table, writes the scalars and the collected offsets, finishes the buffer and returns only its
 * used bytes. This order is required because the FlatBuffers builder does not allow a string,
 * vector or table to be created while another table is open. Reactive properties are read once, so
 * the blob is a snapshot of their current values.
 */
namespace AdComm.Command
{
    using System.Collections.Generic;
    using System.Linq;
    using FlatBuffers;
    using UniRx;
    
    public class GameModelToByteArrayCommand
    {
        private GameModel model;
        private List<ExperimentModel> activeExperiments;
        
        /// <summary>
        /// Only references are stored here, and nothing is read until Execute, so the saved content
        /// is whatever the model and list hold at that moment.
        /// </summary>
        public GameModelToByteArrayCommand(GameModel model, List<ExperimentModel> activeExperiments)
        {
            this.model = model;
            this.activeExperiments = activeExperiments;
        }
        
        public byte[] Execute()
        {
            // 4096 is only the starting capacity; the builder grows its buffer as needed, so
            // larger saves still fit.
            var builder = new FlatBufferBuilder(4096);
            VectorOffset generators = ToFlatBuffer(builder, model.Generators);
            VectorOffset resources = ToFlatBuffer(builder, model.Resources);
            VectorOffset unlocks = ToFlatBuffer(builder, model.Unlocks);
            VectorOffset medals = ToFlatBuffer(builder, model.Medals);
            VectorOffset capsules = ToFlatBuffer(builder, model.Capsules);
            VectorOffset tutorials = ToFlatBuffer(builder, model.CompletedTutorials);
            StringOffset tutorialCheckpoint = builder.CreateString(model.TutorialCheckpoint);
            VectorOffset experiments = ToFlatBuffer(builder, activeExperiments);
            VectorOffset stats = ToFlatBuffer(builder, model.Stats);
            VectorOffset ads = ToFlatBuffer(builder, model.Ads);
            VectorOffset flags = ToFlatBuffer(builder, model.Flags);
            // StorePromos is copied into a List so that the List<StorePromoModel> overload is
            // chosen.
            VectorOffset promos = ToFlatBuffer(builder, model.StorePromos.ToList());

            // From here until EndSaveGameModel the root table is open, so no string or vector may
            // be created; that is why every offset used below was produced above.
            SaveGameModel.StartSaveGameModel(builder);
            SaveGameModel.AddDataVersion(builder, model.DataVersion);
            SaveGameModel.AddSaveVersion(builder, model.SaveVersion);
            // Times are stored as UtcTicks, so the local clock offset does not change the stored
            // value.
            SaveGameModel.AddSaveTime(builder, model.SaveTime.UtcTicks);
            SaveGameModel.AddGenerators(builder, generators);
            SaveGameModel.AddResources2(builder, resources);
            SaveGameModel.AddUnlocks(builder, unlocks);
            SaveGameModel.AddMedals(builder, medals);
            SaveGameModel.AddCrates(builder, capsules);
            SaveGameModel.AddCrateReset(builder, model.CrateResetTimestamp);
            SaveGameModel.AddTutorials(builder, tutorials);
            SaveGameModel.AddTutorialCheckpoint(builder, tutorialCheckpoint);
            SaveGameModel.AddExperiments(builder, experiments);
            SaveGameModel.AddStatistics(builder, stats);
            SaveGameModel.AddAds2(builder, ads);
            SaveGameModel.AddFlags(builder, flags);
            SaveGameModel.AddIsFemale(builder, model.IsFemale.Value);
            SaveGameModel.AddPrestigeTier(builder, model.PrestigeTier.Value);
            SaveGameModel.AddViewedNewsTime(builder, model.ViewedNewsTime.UtcTicks);
            SaveGameModel.AddStorePromos(builder, promos);
            // Convert.ToUInt32 throws OverflowException when the piggy bank value is negative or
            // above uint.MaxValue, which stops the whole save.
            SaveGameModel.AddPiggyBank(builder, System.Convert.ToUInt32(model.PiggyBank.Value));
            SaveGameModel.AddBuyModifierIndex(builder, model.BuyModifierIndex.Value);
            
            // EndSaveGameModel closes the root table, and FinishSaveGameModelBuffer marks it as
            // the buffer's root; without this step the bytes cannot be read back as a
            // SaveGameModel.
            SaveGameModel.FinishSaveGameModelBuffer(builder, SaveGameModel.EndSaveGameModel(builder));
            
            // The builder fills its buffer from the end backwards, so SizedByteArray copies out
            // just the used part rather than the whole backing array.
            return builder.SizedByteArray();
        }
        
        private VectorOffset ToFlatBuffer(FlatBufferBuilder builder, List<GeneratorModel> generators)
        {
            Offset<Generator>[] offsets = new Offset<Generator>[generators.Count];
            for (int i = 0; i < generators.Count; i++)
            {
                var g = generators[i];
                // The name string has to exist before StartGenerator, because the builder rejects
                // creating objects while a table is open.
                StringOffset id = builder.CreateString(g.Name);
                Generator.StartGenerator(builder);
                Generator.AddName(builder, id);
                Generator.AddTimeRemaining(builder, g.TimeRemaining.Value);
                Generator.AddUpgradeLevel(builder, g.UpgradeLevel.Value);
                Generator.AddState(builder, g.CurrentState.Value);
                Generator.AddUnlocked(builder, g.Unlocked.Value);
                offsets[i] = Generator.EndGenerator(builder);
            }
            
            return SaveGameModel.CreateGeneratorsVector(builder, offsets);
        }

        private VectorOffset ToFlatBuffer(FlatBufferBuilder builder, IDictionary<Resources.ResourceModel, ReactiveProperty<double>> resources)
        {
            // The dictionary-based collections (resources, crates, stats, flags) and the tutorial
            // set are written in their enumeration order, without sorting; each array is sized by
            // Count and filled through the running index i.
            var offsets = new Offset<Resource2>[resources.Count];
            var i = 0;
            foreach (var resource in resources)
            {
                var resId = builder.CreateString(resource.Key.Id);
                // Each entry pairs the resource's Id string with its current amount; the
                // ResourceModel key object itself is not saved.
                offsets[i++] = Resource2.CreateResource2(builder, resId, resource.Value.Value);
            }
            
            return SaveGameModel.CreateResources2Vector(builder, offsets);
        }

        private VectorOffset ToFlatBuffer(FlatBufferBuilder builder, List<UnlockModel> unlocks)
        {
            // Awards still in the Locked state are left out, so with ten unlocks of which three
            // are not Locked, the vector holds three entries.
            var actualUnlocks = unlocks.Where(u => u.State != AwardState.Locked).ToArray();
            var offsets = new Offset<Unlock>[actualUnlocks.Length];

            for (int i = 0; i < actualUnlocks.Length; i++)
            {
                var u = actualUnlocks[i];
                // The id is stored as the integer from Base36Helper.ToInt, together with the award
                // state.
                offsets[i] = Unlock.CreateUnlock(builder, Base36Helper.ToInt(u.Id), u.State);
            }
            
            return SaveGameModel.CreateUnlocksVector(builder, offsets.ToArray());
        }

        private VectorOffset ToFlatBuffer(FlatBufferBuilder builder, List<MedalModel> medals)
        {
            // Medals follow the same rule as unlocks: only the non-Locked ones are saved.
            var actualMedals = medals.Where(u => u.State != AwardState.Locked).ToArray();
            var offsets = new Offset<Medal>[actualMedals.Length];
            
            for (int i = 0; i < actualMedals.Length; i++)
            {
                var m = actualMedals[i];
                offsets[i] = Medal.CreateMedal(builder, Base36Helper.ToInt(m.Id), m.State);
            }
            
            return SaveGameModel.CreateMedalsVector(builder, offsets.ToArray());
        }

        private VectorOffset ToFlatBuffer(FlatBufferBuilder builder, IDictionary<string, CapsuleModel> crates)
        {
            var i = 0;
            var offsets = new Offset<Crate>[crates.Count];
            foreach(var crate in crates)
            {
                var id = builder.CreateString(crate.Key);
                // In the default unchecked context the byte cast keeps only the low 8 bits, so a
                // daily drop count of 300 would be stored as 44.
                offsets[i++] = Crate.CreateCrate(builder, id, (byte)crate.Value.DailyDropCount.Value);
            }
            
            return SaveGameModel.CreateCratesVector(builder, offsets);
        }

        private VectorOffset ToFlatBuffer(FlatBufferBuilder builder, HashSet<string> completedTutorials)
        {
            var i = 0;
            var tutorialOffsets = new StringOffset[completedTutorials.Count];
            foreach (var tut in completedTutorials)
            {
                // A HashSet holds no duplicates, so each completed tutorial name is written once.
                tutorialOffsets[i++] = builder.CreateString(tut);
            }
            
            return SaveGameModel.CreateTutorialsVector(builder, tutorialOffsets);
        }

        private VectorOffset ToFlatBuffer(FlatBufferBuilder builder, List<ExperimentModel> experiments)
        {
            var i = 0;
            var experOffsets = new Offset<Experiment>[experiments.Count];
            foreach (var experiment in experiments)
            {
                // CreateString runs as an argument before CreateExperiment opens its table, which
                // keeps to the nesting rule.
                experOffsets[i++] = Experiment.CreateExperiment(builder, builder.CreateString(experiment.Id), experiment.TimeRemaining.Value, experiment.ActiveCount);
            }

            return SaveGameModel.CreateExperimentsVector(builder, experOffsets);
        }

        private VectorOffset ToFlatBuffer(FlatBufferBuilder builder, IDictionary<string, ReactiveProperty<double>> stats)
        {
            var i = 0;
            var statOffsets = new Offset<Statistic>[stats.Count];
            foreach (var stat in stats)
            {
                var id = builder.CreateString(stat.Key);
                statOffsets[i++] = Statistic.CreateStatistic(builder, id, stat.Value.Value);
            }

            return SaveGameModel.CreateStatisticsVector(builder, statOffsets);
        }

        private VectorOffset ToFlatBuffer(FlatBufferBuilder builder, List<AdModel> ads)
        {
            // Ads with no views (CurrentViews of 0 or less) are omitted, and the views and limit
            // are narrowed to bytes with the same 8-bit truncation as crate counts.
            var actualAds = ads.Where(ad => ad.CurrentViews.Value > 0).ToArray();
            var offsets = new Offset<Ad2>[actualAds.Length];

            for (int i = 0; i < actualAds.Length; i++)
            {
                var ad = actualAds[i];
                offsets[i] = Ad2.CreateAd2(builder, 
                                          Base36Helper.ToInt(ad.Id), 
                                          ad.TimeRemaining.Value, 
                                          (byte)ad.CurrentViews.Value, 
                                          (byte)ad.ViewsToLimit.Value);
            }
            
            return SaveGameModel.CreateAds2Vector(builder, offsets);
        }

        private VectorOffset ToFlatBuffer(FlatBufferBuilder builder, IDictionary<string, byte> flags)
        {
            var offsets = new Offset<Flag>[flags.Count];
            var i = 0;

            foreach(var flag in flags)
            {
                var nameId = builder.CreateString(flag.Key);
                offsets[i++] = Flag.CreateFlag(builder, nameId, flag.Value);
            }

            return SaveGameModel.CreateFlagsVector(builder, offsets);
        }

        private VectorOffset ToFlatBuffer(FlatBufferBuilder builder, List<StorePromoModel> promos)
        {
            var offsets = new Offset<StorePromo>[promos.Count];
            for (var i = 0; i < promos.Count; i++)
            {
                var id = builder.CreateString(promos[i].Id);
                // Expiry is written through Ticks, not UtcTicks as the save time is, and Purchased
                // is narrowed to a single byte.
                offsets[i] = StorePromo.CreateStorePromo(builder, id, promos[i].Expiry.Ticks, System.Convert.ToByte(promos[i].Purchased));
            }

            return SaveGameModel.CreateStorePromosVector(builder, offsets);
        }
    }
}
