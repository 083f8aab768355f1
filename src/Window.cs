/*
 * Runs a UI window's lifecycle through its Animator. OnIntro and OnExit set the "Intro" and
 * "Outro" triggers, and OnIntroFinished and OnOutroFinished report that each animation has ended.
 * The callback given to OnExit is held until OnOutroFinished runs it and destroys the window.
 * Every close button asks the injected navigation service to close the window.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using UnityEngine.EventSystems;
using Adic;
using AdComm;

[RequireComponent(typeof(Animator))]

public class Window : MonoBehaviour
{
	public string WindowName;

	public event Action<Window> IntroAnimCompleted;
	public event Action<Window> OutroAnimStarted;

	private Action onOutroFinished;

	public List<Button> CloseBtns = new List<Button>();

	public bool HideBackground = true;

	private Animator animator;

	[Inject]
	private NavigationService navService;

	void Awake ()
	{
		MonoInjectionExtension.Inject (this);
		animator = GetComponent<Animator> ();

		// Each subscription is tied to this game object, so it is disposed when the window is
		// destroyed.
		CloseBtns.ForEach(btn => {btn.OnClickAsObservable().Subscribe(x => {
				navService.CloseWindow();
			}).AddTo(this.gameObject);
		});
	}

	public void OnIntro()
	{
		animator.SetTrigger("Intro");
	}

	public void OnExit(Action onExitComplete)
	{
		// Kept until OnOutroFinished, because the outro animation runs after this method returns.
		onOutroFinished = onExitComplete;
		animator.SetTrigger("Outro");
		
		if (OutroAnimStarted != null)
		{
			OutroAnimStarted(this);
		}
	}

	public void OnIntroFinished()
	{
		if (IntroAnimCompleted != null)
		{
			IntroAnimCompleted (this);
		}	
	}

	public void OnOutroFinished()
	{
		if (onOutroFinished != null)
		{
			onOutroFinished();	
		}
		
		GameObject.Destroy(this.gameObject, 0.05f);
	}
}
