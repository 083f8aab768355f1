/*
 * Shows or hides one resource tab by the unlock state of the generator named by UnlockResource.
 * While that generator reports Running, the tab plays a sprite animation. Each Running report
 * resets a countdown to TotalTime, and a single coroutine counts it down each frame. When the
 * countdown runs out, the coroutine shows the first sprite and disables the animator.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using FullInspector;
using Adic;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace AdComm
{
	public class ResourceTabView : BaseBehavior
	{
		public string UnlockResource;
		public ExtensionsToggle ExtensionToggle;
		public List<GameObject> EnabledGameObjects;
		public List<GameObject> DisabledGameObjects;
		public SpriteAnimatorView SpriteAnimatorView;

		[Inject] private GameModel model;

		private float animTimer;
		private bool isDestroyed = false;

		void Start()
		{
			this.Inject();
			var generator = model.GeneratorMap[Resources.Get(UnlockResource)];
			generator.Unlocked.Subscribe(OnStateChanged).AddTo(gameObject);
			if (SpriteAnimatorView != null)
			{
				generator.CurrentState.Where(x => x == GeneratorState.Running).Subscribe(OnGeneratorRunning).AddTo(gameObject);
			}
		}

		void OnDestroy()
		{
			isDestroyed = true;
		}

		private void OnStateChanged(UnlockState state)
		{
			var unlocked = ((state & UnlockState.Unlocked) == UnlockState.Unlocked);
			// A purchased generator hides the tab. Otherwise the Unlocked flag sets interactivity
			// and the two object lists; a locked tab shows DisabledGameObjects.
			gameObject.SetActive((state & UnlockState.Purchased) == 0);
			ExtensionToggle.interactable = unlocked;
			for (int i = 0; i < EnabledGameObjects.Count; i++)
			{
				EnabledGameObjects[i].SetActive(unlocked);
			}

			for (int i = 0; i < DisabledGameObjects.Count; i++)
			{
				DisabledGameObjects[i].SetActive(!unlocked);
			}
		}

		private void OnGeneratorRunning(GeneratorState state)
		{
			// While the countdown is running, a report only extends it, which keeps to one
			// coroutine.
			if (animTimer <= 0)
			{
				animTimer = SpriteAnimatorView.TotalTime;
				RunAnimation().ToObservable(false).StartAsCoroutine();
			}
			else
			{
				animTimer = SpriteAnimatorView.TotalTime;
			}
		}

		private IEnumerator RunAnimation()
		{
			SpriteAnimatorView.enabled = true;
			while (animTimer > 0)
			{
				animTimer -= Time.deltaTime;
				yield return null;
			}
			// The coroutine is not stopped with this object, so it checks isDestroyed before
			// touching the animator.
			if (isDestroyed)
			{
				yield break;
			}
			SpriteAnimatorView.Img_Image.sprite = SpriteAnimatorView.Sprites[0];
			SpriteAnimatorView.enabled = false;
		}
	}
}
