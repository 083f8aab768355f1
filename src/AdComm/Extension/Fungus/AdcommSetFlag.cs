using Fungus;
using Adic;

namespace AdComm.Extension.Fungus
{
	/// <summary>
	/// Set a flag value
	/// </summary>
	[CommandInfo("AdComm",
				 "Set Flag",
				 "Set a flag value")]
	[UnityEngine.AddComponentMenu("")]
	public class AdcommSetFlag : global::Fungus.Command
	{
		public string  FlagKey;
		public bool    FlagValue = true;

		[Inject]
		private GameModel gameModel;

		public override void OnEnter()
		{
			// Injection runs on every entry.
			this.Inject();
			// Flags are stored as bytes: 1 for true, 0 for false.
			gameModel.Flags[this.FlagKey] = FlagValue ? GameModel.FLAG_ON : GameModel.FLAG_OFF;

			Continue();
		}

		/// <summary>
		/// Returns a summary that is shown in the command list
		/// </summary>
		public override string GetSummary()
		{
			return string.Format("Setting flag ({0}) to {1}",
							  	FlagKey,
							  	FlagValue.ToString()
				);
		}
	}
}
