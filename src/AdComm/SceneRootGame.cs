using UnityEngine;
using UniRx;
using Adic;
using Adic.Container;
using Platforms;
using Platforms.Logger;
using AdComm.Command;
using Logger = Platforms.Logger.Logger;

namespace AdComm
{
	/// <summary>
	/// Scene root game.
	/// </summary>
	public class SceneRootGame : MonoBehaviour
	{
		/// <summary>
		/// The game controller.
		/// </summary>
		[Inject] private GameController game;

		/// <summary>
		/// The container.
		/// </summary>
		[Inject] private IInjectionContainer container;

		/// <summary>
		/// The play fab.
		/// </summary>
		[Inject] private PlayFabWrapper playFab;
		[Inject] private NavigationService navService;

		/// <summary>
		/// The logger.
		/// </summary>
		private Logger logger;

		/// <summary>
		/// Start this instance.
		/// </summary>
		private void Start()
		{
			logger = Logger.GetLogger(this);
			logger.Debug("Starting...");

			// The fields marked [Inject] are null until this call, so it must come before any use
			// of container or game.
			this.Inject();

			// Any earlier AudioController binding is removed first so the one found in this scene
			// replaces it.
			if (container.ContainsBindingFor<AudioController>())
				container.Unbind<AudioController>();

			container.Bind<AudioController>().To<AudioController>(FindObjectOfType<AudioController>());
			game.Init();


			// The replayed start event pairs with the loading-complete event, so the welcome modal
			// waits until the loading screen has faded, and only starts with offline earnings
			// above zero. Take(1) shows it once.
			ReplayBroker.Default.Receive<GameController.GameStartedEvent>()
				.Where(evt => evt.OfflineEarnings > 0)
				.CombineLatest(MessageBroker.Default.Receive<SceneRootLoading.SceneRootLoadingCompleteEvent>(), (evt, _) => evt)
				.Take(1)
				.Subscribe(evt => {
					navService.CreateModal<WelcomeBackModal>("Prefabs/Modals/WelcomeBackModal").Wire(evt.OfflineTime, evt.OfflineEarnings);
				}).AddTo(gameObject);

		}
	}
}
