/*
 * Extension methods that turn JSON cost and output entries into GeneratorData records. Each
 * resource id is resolved through Resources.Get, so the registry must already hold those ids.
 */
using System.Linq;
using AdComm;
using PlayFab;

namespace AdComm.JsonData
{
	public static class CostDataHelper {
		public static GeneratorData.CostData Convert (this CostDataJson old) {
			if (old == null) return null;

			var cost = new GeneratorData.CostData();

			cost.Resource = Resources.Get(old.Resource);
			cost.Qty = old.Qty;

			return cost;
		}

		/// <summary>
		/// A null array gives null; elements are converted like the single-entry overload but are
		/// not null-checked themselves.
		/// </summary>
		public static GeneratorData.CostData[] Convert (this CostDataJson[] list) {
			if (list == null) return null;
			
			return list.Select (v => { var cost = new GeneratorData.CostData(); cost.Resource = Resources.Get(v.Resource); cost.Qty = v.Qty; return cost; } ).ToArray();
		}

		public static GeneratorData.GenerateData Convert (this GenerateDataJson old) {
			if (old == null) return null;
			
			var gen = new GeneratorData.GenerateData();

			gen.Resource = Resources.Get(old.Resource);
			gen.Qty = old.Qty;

			return gen;
		}
	}
}
