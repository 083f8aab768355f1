/*
 * Writes localized display text into loaded game data: a token key is built from each entry's id
 * and passed to LocalizationService. Resources, medals, unlocks, ads and experiments are handled
 * in both the DataService definitions and the GameModel instances. Store catalog items get their
 * names and descriptions last. Execute takes the localization service, DataService, GameModel and
 * platform store, in that order.
 */
using System.Linq;
using AdComm.JsonData;
using PlayFab;
using System;
using Platforms;

namespace AdComm
{
	public class LocalizeGameDataCommand : Adic.Command
	{
		public LocalizeGameDataCommand ()
		{

		}

		public override void Execute (params object[] parameters)
		{
			var localization = (LocalizationService)parameters [0];
			var rawData = (DataService)parameters [1];
			var model = (GameModel)parameters [2];
			var store = (IPlatformStore)parameters [3];
			LocalizeGameData (localization, rawData, model, store);
		}

		private void LocalizeGameData (LocalizationService localization, DataService rawData, GameModel model, IPlatformStore store)
		{
			// Walks the static Resources registry that ProcessGameDataCommand fills, so this must
			// run after game data is processed. For example, id "ore" gives resource.ore.singular,
			// resource.ore.plural, resource.ore.action and resource.ore.actioning.
			foreach (var resource in Resources.ResourceList) {
				resource.Singular = localization.TranslateToken (string.Format ("resource.{0}.singular", resource.Id));
				resource.Plural = localization.TranslateToken (string.Format ("resource.{0}.plural", resource.Id));
				resource.Action = localization.TranslateToken (string.Format ("resource.{0}.action", resource.Id));
				resource.ActionIng = localization.TranslateToken (string.Format ("resource.{0}.actioning", resource.Id));
			}

			// The DataService and GameModel collections are walked separately so each one's
			// objects get the text; an object reachable from both is simply translated twice.
			foreach (var medal in rawData.Medals) {
				medal.Name = localization.TranslateToken (string.Format ("medal.{0}.name", medal.Id));
			}

			foreach (var medal in model.Medals) {
				medal.Name = localization.TranslateToken (string.Format ("medal.{0}.name", medal.Id));
			}

			foreach (var unlock in rawData.Unlocks) {
				unlock.Name = localization.TranslateToken (string.Format ("unlock.{0}.name", unlock.Id));
			}

			foreach (var unlock in model.Unlocks) {
				unlock.Name = localization.TranslateToken (string.Format ("unlock.{0}.name", unlock.Id));
			}

			foreach (var ad in rawData.Ads) {
				ad.Name = localization.TranslateToken (string.Format ("ad.{0}.name", ad.Id));
				ad.Description = localization.TranslateToken (string.Format ("ad.{0}.description", ad.Id));
			}

			foreach (var ad in model.Ads) {
				ad.Name = localization.TranslateToken (string.Format ("ad.{0}.name", ad.Id));
				ad.Description = localization.TranslateToken (string.Format ("ad.{0}.description", ad.Id));
			}

			foreach (var exp in rawData.Experiments) {
				exp.Name = localization.TranslateToken (string.Format ("experiment.{0}.name", exp.Id));
				exp.Description = localization.TranslateToken (string.Format ("experiment.{0}.description", exp.Id));

				// Only rewards that already have a description are translated, and the key uses
				// the reward's position. For example, the third reward of experiment "e1" uses
				// experiment.e1.reward.2.description.
				for (var i = 0; i < exp.Rewards.Length; i++) {
					if (!string.IsNullOrEmpty(exp.Rewards[i].Description)) {
						exp.Rewards[i].Description = localization.TranslateToken (
							string.Format ("experiment.{0}.reward.{1}.description", exp.Id, i)
						);
					}
				}
			}

			foreach (var exp in model.Experiments) {
				exp.Name = localization.TranslateToken (string.Format ("experiment.{0}.name", exp.Id));
				exp.Description = localization.TranslateToken (string.Format ("experiment.{0}.description", exp.Id));

				for (var i = 0; i < exp.Rewards.Length; i++) {
					if (!string.IsNullOrEmpty(exp.Rewards[i].Description)) {
						exp.Rewards[i].Description = localization.TranslateToken (
							string.Format ("experiment.{0}.reward.{1}.description", exp.Id, i)
						);
					}
				}
			}

			foreach (var item in store.CatalogStore) {
				// Catalog items are matched on the Android-form ItemId. A match supplies
				// InternalId for keys such as store.pack1.name; with no match, the catalog's own
				// ItemId forms the key.
				var match = rawData.Store.FirstOrDefault ( x => x.ItemId == item.ItemId );
				if (match != null)
				{
					item.CatalogItem.DisplayName = localization.TranslateToken (string.Format ("store.{0}.name", match.InternalId));
					item.CatalogItem.Description = localization.TranslateToken (string.Format ("store.{0}.description", match.InternalId));
				}
				else {
					item.CatalogItem.DisplayName = localization.TranslateToken (string.Format ("store.{0}.name", item.ItemId));
					item.CatalogItem.Description = localization.TranslateToken (string.Format ("store.{0}.description", item.ItemId));
				}
			}
		}
	}
}
