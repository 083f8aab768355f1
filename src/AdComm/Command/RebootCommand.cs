using Adic;
using AdComm.Service.Save;
using UniRx;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace AdComm.Command
{
	public class RebootCommand : Adic.Command
	{
		[Inject]
		private TimerService timerService;

		[Inject]
		private SaveService saveService;

		public RebootCommand ()
		{

		}

		/// <summary>
		/// If a save is in progress, the reboot waits for it to complete. Either way the reboot
		/// resets DataService.Instance first.
		/// </summary>
		public override void Execute (params object[] parameters)
		{
			timerService.StopClock ();

			if (saveService.IsSaving) {
				saveService.SaveComplete += Reboot;
			} else {
				Reboot ();
			}

		}

		private void Reboot() {
			DataService.Instance.Reset ();
			for (int i = 0; i < SceneManager.sceneCount; i++) {
				var scene = SceneManager.GetSceneAt (i);

				var objs = scene.GetRootGameObjects ();
				// Root objects are destroyed in reverse, leaving scene 0 to be reloaded fresh.
				for (int o = objs.Length - 1; o >= 0; o--) {
					GameObject.Destroy (objs [o]);
				}
			}
			// The GameRoot is destroyed immediately so no copy remains when scene 0 loads.
			// FindObjectOfType returning null would throw.
			GameObject.DestroyImmediate(GameObject.FindObjectOfType<GameRoot>().gameObject);

			// The replay broker is cleared so the new session does not receive events replayed
			// from the old one.
			((ReplayBroker)ReplayBroker.Default).Reset ();

			SceneManager.LoadScene (0);
		}
	}
}
