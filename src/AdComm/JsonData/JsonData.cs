/*
 * Root shape of the game-data JSON, which ProcessGameDataCommand deserializes into and then
 * iterates list by list.
 */
using System.Collections.Generic;
using PlayFab;
using AdComm.Command;
using Platforms.Logger;

namespace AdComm.JsonData
{
    public class JsonData 
    {
		public List<Resources.ResourceModel> Resources;
		public List<GeneratorDataJson> Generators;
		public List<UnlockDataJson> Unlocks;
		public List<ExperimentDataJson> Experiments;
		public List<MedalDataJson> Medals;
		public List<CrateDataJson> Crates;
		public List<TvModel> Tvs;
		public List<AdModel> Ads;
		public List<SegmentModel> Segments;
		public List<PrestigeTierModel> PrestigeTiers;
		public List<MedalRewardModel> MedalRewards;
		
		/// <summary>
		/// Store is the only list with an initializer, so it stays an empty list when the JSON
		/// omits it; the others stay null.
		/// </summary>
		public List<StoreItemData> Store = new List<StoreItemData> ();
    }
}
