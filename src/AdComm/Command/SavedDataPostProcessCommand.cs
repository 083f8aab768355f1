/*
 * After saved data loads, checks whether it predates the current save format or is being migrated.
 * If so, it holds the hard-reset flow and shows a popup; confirming the popup shows a loading
 * modal, publishes a HardResetEvent and runs the hard reset.
 */
using UniRx;

namespace AdComm.Command
{

	using Adic;
	using Adic.Container;

	using UnityEngine;

	public class SavedDataPostProcessCommand
	{
		[Inject]
		private HardResetExecuteCommand executeCommand;

		[Inject]
		private NavigationService navService;

		private const string HOLD_KEY = "hard-reset";
		
		public SavedDataPostProcessCommand() {

		}
		
		public void Execute(DataService.ExternalDataModel data) {
			// && binds tighter than ||, so this matches DataVersion 1 through 5, or any version
			// while MigratingSteamData is set. Version 0 alone does not match.
			if (data.SaveGameModel.DataVersion > 0 && data.SaveGameModel.DataVersion < 6 || data.MigratingSteamData)  {
				MessageBroker.Default.Publish(new HoldController.HoldReleaseEvent (HOLD_KEY, HoldController.HoldReleaseEvent.Type.Hold));

				var args = new object[] { 
					"Data format changes"
					, "We've changed how data is saved and need to reset all your game progress.  Any gold you spent real-world money on will be returned and ready for more experiments!"
					, "Sounds Good"
					, new System.Action(OnReset)
					, false
					, false
				};
				navService.CreateModal ("Prefabs/Modals/PopupModal", args);
			}
		}
		
		private void OnReset() {
			navService.CreateModal ("Prefabs/Modals/LoadingModal");
			
			ReplayBroker.Default.Publish(new HardResetEvent() {
				ResetType = HardResetEvent.EType.BalanceChange
			});
			
			executeCommand.Execute();
		}
	}
}
