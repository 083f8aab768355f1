using System.Linq;
using PlayFab.ClientModels;
using UniRx;
using UnityEngine;

namespace AdComm{
	public class CrateBadgePresenter : MonoBehaviour {

		// References
		public NumberBadgeView Go_BadgeView;

		// Data
		ReactiveProperty<int> crateCount = new ReactiveProperty<int> ();

		// Inject
		[Adic.Inject]
		DataService dataService;

		void Start () {
			this.Inject ();
			// Update badge whenever a crate exits or enters the player inventory

			// Get count for all instance of uses Remaining
			crateCount.Value = dataService.ExternalData.Inventory
				.Where(i => i.ItemClass ==  "Crate")
				.Select(i => i.RemainingUses ?? 1)
				.Sum();

			crateCount.SubscribeToProperty (Go_BadgeView.Value);

			// New crate
			MessageBroker.Default.Receive<CapsuleDropService.DropEvent>()
				.Subscribe (_ => crateCount.Value += 1)
				.AddTo(gameObject);

			MessageBroker.Default.Receive<DataService.ItemConsumedEvent>()
				.Where(evt => evt.ItemInstance.ItemClass == "Crate" )
				.Subscribe (evt => crateCount.Value -= evt.RemainingUsesRemoved)
				.AddTo(gameObject);
		}
	}
}
