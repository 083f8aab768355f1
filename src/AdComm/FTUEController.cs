/*
 * Runs first-time tutorials one at a time from a queue kept sorted by GameObject name.
 * EnqueueTutorial adds tutorials, and each frame Update starts the head of the queue when none is
 * running and its modal conditions hold. A started tutorial stays queued until CompleteTutorial
 * clears it from both the running slot and the queue. SetCurrentTutorialStep records the current
 * Fungus command so AdvanceTutorial can continue it, and when a bypass setting applies, Start
 * writes the configured flag values into the model and deactivates the object.
 */
using Adic;
using Fungus;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.SceneManagement;
using Debug = UnityEngine.Debug;

namespace AdComm
{
	public class FTUEController : MonoBehaviour
	{
		public struct BypassFTUEEvent
		{
		}

		public ReactiveProperty<TutorialStartController> RunningTutorial = new ReactiveProperty<TutorialStartController>();
		private string							CurrentTutorialStep = string.Empty;
		public bool TutorialIsRunning	{ get { return RunningTutorial.Value != null; } }
		public bool BypassFtueInEditor = true;
		public bool BypassFtueInBuilds = false;
		public bool DebugMode = false;
		public int TutorialTimeOutLength;

		private Fungus.Command CurrentTutorialCommand;

		[Serializable]
		public class FlagKeyValueItem
		{
			public string Key;
			public bool Value;
		}

		public GameObject TutorialSet;							//All tutorials should be children of this object
		public List<GameObject> FTUEModalIgnoreList;				//list of Gameobjects that indicate a Modal window is open
		public List<FlagKeyValueItem> FTUEBypassFlagKeysAndValues;	//List of flags and their bypass values that are set when FTUE is turned off

		public Animator TutorialAnimator;

		private TutorialStartController[] Tutorials;
		private TMP_Text[] Dialogs;
		private List<TutorialStartController> QueuedTutorials;		//list of Tutorials that are waiting to get triggered

		private DateTime TutorialStepStarted;

		private bool TimeoutWarningLoggedOnThisStep = false;

		[Inject]
		private GameModel gameModel;

		[Inject]
		private NavigationService NavigationService;

		void Start()
		{
			this.Inject();

			//in lieu of using reactive property in a non monobehaviour class.
			//when a game is loaded in via messagebroker, set bypassftUEinBuilds to true;
			ReplayBroker.Default.Receive<BypassFTUEEvent>()
				.Subscribe(_ =>
				{
					BypassFtueInBuilds = true;
				}).AddTo(this);

			// The subscription is made before this check, so a bypass event delivered while
			// subscribing already counts here. The rest of Start still runs after deactivation, so
			// the tutorial arrays and queue are still built.
			if (BypassFtueInBuilds || (UnityEngine.Application.isEditor && BypassFtueInEditor))
			{
				SetAllFTUEFlags();
				gameObject.SetActive( false );
				enabled = false;
			}

			Tutorials = TutorialSet.GetComponentsInChildren<TutorialStartController>(true);
			Dialogs = gameObject.GetComponentsInChildren<TextMeshProUGUI>(true);
			QueuedTutorials = new List<TutorialStartController>();

			DeactivateDialogs();

			foreach (TutorialStartController Tutorial in Tutorials)
			{
				Tutorial.Init();
			}
		}

		void Update()
		{
			if(!TutorialIsRunning && QueuedTutorials.Count > 0 && CanStartTutorial(QueuedTutorials[0]))
			{
                // Clears any TimeOut trigger still pending so it isn't consumed after the next
                // tutorial begins.
                TutorialAnimator.ResetTrigger("TimeOut");
                // Dropping inactive tutorials can empty the queue or change its head, so both are
                // checked again before starting.
                ClearDisabledTutorials();

				if (QueuedTutorials.Count > 0 && CanStartTutorial(QueuedTutorials[0]))
				{
					RunningTutorial.Value = QueuedTutorials[0];
					RunningTutorial.Value.BeginTutorial();
				}
			}
		}

		private void SetAllFTUEFlags()
		{
			foreach (FlagKeyValueItem Flag in FTUEBypassFlagKeysAndValues )
			{
				gameModel.Flags[Flag.Key] = Flag.Value == true ? GameModel.FLAG_ON : GameModel.FLAG_OFF;
			}
		}

		/// <summary>
		/// Rebuilds the queue from only the tutorials whose objects are active in the hierarchy and
		/// re-sorts it by name, so a tutorial deactivated while waiting is dropped rather than
		/// started.
		/// </summary>
		public void ClearDisabledTutorials()
		{
			List<TutorialStartController> tutorial_list = new List<TutorialStartController>();

			foreach (TutorialStartController controller in QueuedTutorials)
			{
				if (controller.gameObject.activeInHierarchy) tutorial_list.Add(controller);
			}

			// string.CompareTo compares culture-aware text, not numbers, so Tut10 sorts before
			// Tut2.
			tutorial_list.Sort(new TutorialNameComparer());

			QueuedTutorials = tutorial_list;
		}



		/// <summary>
		/// A tutorial may start only while no scene named Loading is loaded. With a non-empty
		/// exception list, every listed modal must be open: for a list of A and B, with A open and
		/// B closed, the result is false. Otherwise, any open modal from the shared ignore list
		/// blocks the tutorial.
		/// </summary>
		private bool CanStartTutorial(TutorialStartController tutorial)
		{
            if (SceneManager.GetSceneByName("Loading").isLoaded)
                return false;

            if (tutorial.FTUEModalExceptionList.Count > 0)
            {
                bool can_start = true;

                foreach (GameObject modal in tutorial.FTUEModalExceptionList)
                {
                    if (!NavigationService.IsModalOrWindowActive(modal))
                    {
                        can_start = false;
                        break;
                    }
                }

                return can_start;
            }

            foreach (GameObject modal in FTUEModalIgnoreList)
            {
                if (NavigationService.IsModalOrWindowActive(modal))
                    return false;
            }
            return true;
		}

		/// <summary>
		/// Coroutine that checks CanStartTutorial once, then yields one frame at a time and checks
		/// again until it passes; it ends at once if the tutorial can already start.
		/// </summary>
		public IEnumerator WaitForCanResume(TutorialStartController tutorial)
		{
			bool can_resume = CanStartTutorial(tutorial);

			while(!can_resume)
			{
				yield return null;
				can_resume = CanStartTutorial(tutorial);
			}
		}

		/// <summary>
		/// Uses a looser test than CanStartTutorial: it only asks whether the navigation service
		/// reports any modal open, with no list or scene checks.
		/// </summary>
		public bool CanResumeTutorial()
		{
			return !NavigationService.ModalsOpen;
		}

		public void EnqueueTutorial(TutorialStartController tutorial)
		{
			// Duplicates and tutorials whose component is not both active and enabled are ignored.
			if (!QueuedTutorials.Contains(tutorial) && tutorial.isActiveAndEnabled)
			{
				QueuedTutorials.Add(tutorial);
				QueuedTutorials.Sort( new TutorialNameComparer());
			}
		}

		public void CompleteTutorial(TutorialStartController tutorial)
		{
			// The running slot is cleared only when it holds this tutorial. The step and command
			// are reset regardless, so AdvanceTutorial does nothing until a new step is set.
			if(RunningTutorial.Value == tutorial)
				RunningTutorial.Value = null;

			if (QueuedTutorials.Contains(tutorial))
			{
				QueuedTutorials.Remove(tutorial);
				QueuedTutorials.Sort(new TutorialNameComparer());
			}

			CurrentTutorialStep = string.Empty;
			CurrentTutorialCommand = null;
		}

		public void AdvanceTutorial()
		{
			if(CurrentTutorialCommand != null)
			{
				// Continues only a command whose exact runtime type equals the one resolved from
				// the name Fungus.Say; subclasses fail this equality test.
				if(CurrentTutorialCommand.GetType() == Type.GetType("Fungus.Say"))
				{
					CurrentTutorialCommand.Continue();
				}
			}
		}

		public void ClearDialogs()
		{
			foreach(TMP_Text text in Dialogs )
			{
				TextMeshProUGUI tmpText = text as TextMeshProUGUI;
				tmpText.text = string.Empty;
			}
		}

		public void DeactivateDialogs()
		{
			// Without the includeInactive argument this finds only dialogs on active objects, and
			// inactive ones are left as they are.
			SayDialog[] say_dialogs = gameObject.GetComponentsInChildren<SayDialog>();
			foreach(SayDialog say_dialog in say_dialogs)
			{
				say_dialog.gameObject.SetActive(false);
			}
		}

		public void ClearAllArrows()
		{
			GameObject[] Arrows = GameObject.FindGameObjectsWithTag("Arrow");

			foreach(GameObject Arrow in Arrows)
			{
				if(Arrow != null)
				{
					Destroy(Arrow);
				}
			}
		}

		/// <summary>
		/// Resets the speaker, tint and outro states and fires TimeOut, which Update clears again
		/// before starting the next tutorial.
		/// </summary>
		private void ReInitializeAnimationTriggers()
		{
			TutorialAnimator.SetBool("ShowingScientist", false);
			TutorialAnimator.SetBool("ShowingGeneral", false);
			TutorialAnimator.SetBool("TintIdle", false);

			TutorialAnimator.SetBool("Outro", false);

			TutorialAnimator.SetTrigger("TimeOut");
		}

		public void SetCurrentTutorialStep( string tutorial_step, Fungus.Command command)
		{
			CurrentTutorialCommand = command;

			CurrentTutorialStep = tutorial_step;
			TutorialStepStarted = DateTime.Now;
			TimeoutWarningLoggedOnThisStep = false;
		}

		private void OnGUI()
		{
			if (DebugMode)
			{
				GUIStyle style = new GUIStyle();

				if (TutorialIsRunning)
				{
					style.normal.textColor = Color.green;
					GUI.Label(new UnityEngine.Rect(15, 350, 300, 50), RunningTutorial.Value.name, style);
				}

				if(QueuedTutorials.Count > 0)
				{
					style.normal.textColor = Color.yellow;

					string queued_string = string.Empty;

					foreach (TutorialStartController controller in QueuedTutorials)
					{
						// The running tutorial is still in the queue, so it is left out of the
						// yellow list.
						if( controller != RunningTutorial.Value )
							queued_string += controller.name + "\n";
					}

					GUI.Label(new UnityEngine.Rect(15, 365, 300, 50), queued_string, style);
				}

				style.normal.textColor = Color.cyan;
				style.fontSize = 12;
				GUI.Label(new UnityEngine.Rect(15, 310, 300, 50), CurrentTutorialStep, style);
			}
		}

		private class TutorialNameComparer : IComparer<TutorialStartController>
		{
			public int Compare(TutorialStartController lhs, TutorialStartController rhs)
			{
				return lhs.name.CompareTo(rhs.name);
			}
		}
	}
}
