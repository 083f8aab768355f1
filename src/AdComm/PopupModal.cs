/*
 * Configures a generic popup from positional Init arguments, with a close button, an optional
 * action button and an optional version label. The label shows the build version with a short
 * commit prefix, and three quick clicks on it invoke the version callback passed to Init. The
 * action subscription is held separately, so each Init can replace it and disabling the popup
 * drops it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace AdComm
{
	public class PopupModal : ModalBase
	{
		private void Start()
		{
			this.Btn_Close.OnClickAsObservable().Subscribe(new Action<Unit>(this.CloseModal)).AddTo(this.gameObject);
			WelveFen.BuildArtifact instance = WelveFen.BuildArtifact.Load();
			// Substring needs a commit string of at least eight characters.
			this.Txt_Version.text = string.Format("{0}-{1}", instance.version, instance.commit.Substring(0, 8));
			IObservable<PointerEventData> versionBtnClicked = this.Txt_Version.OnPointerClickAsObservable();
			// Throttle emits after 250 ms without a click, which closes each buffer. A burst of
			// exactly three clicks with shorter gaps fires the callback, while two or four clicks
			// do not.
			versionBtnClicked.Buffer(versionBtnClicked.Throttle(TimeSpan.FromMilliseconds(250.0))).Where(delegate(IList<PointerEventData> stream)
			{
				if (stream.Count == 3)
				{
					// The callback is read at click time, so the Init call that sets it may come
					// after Start.
					return this.onVersionActivated != null;
				}
				return false;
			}).Subscribe(delegate(IList<PointerEventData> _)
			{
				this.onVersionActivated();
			}).AddTo(this);
		}

		private void OnDisable()
		{
			this.actionDisposable.Dispose();
		}

		/// <summary>
		/// The args are positional: 0 header, 1 message, 2 close text (default " Got it!"), 3
		/// action, 4 show version, 5 show close (default: when no action), 6 version callback. To
		/// pass a later arg, every earlier one must also be given, and 4 and 5 must be bools when
		/// present.
		/// </summary>
		public override void Init(params object[] args)
		{
			base.Init(args);
			string header = args[0] as string;
			string message = args[1] as string;
			string actionText = (args.Length <= 2) ? " Got it!" : (args[2] as string);
			Action action = (args.Length <= 3) ? null : (args[3] as Action);
			bool showVersion = args.Length > 4 && (bool)args[4];
			bool showCloseBtn = args.Length > 5 ? (bool)args[5] : action == null;
			Action showVersionPopup = (args.Length <= 6) ? null : (args[6] as Action);
			this.Txt_Header.text = header;
			this.Txt_Message.text = message;
			this.Txt_Close.text = actionText;
			this.Txt_Version.gameObject.SetActive(showVersion);
			// The action button is hidden first, so a reused popup without an action does not keep
			// the button from an earlier Init.
			this.Btn_Action.gameObject.SetActive(false);
			this.onVersionActivated = showVersionPopup;
			this.Btn_Close.gameObject.SetActive(showCloseBtn);
			if (action != null)
			{
				this.Btn_Action.gameObject.SetActive(true);
				// Disposing the old subscription keeps an earlier action from firing along with
				// the new one.
				this.actionDisposable.Dispose();
				this.actionDisposable = this.Btn_Action.OnClickAsObservable().Subscribe(delegate(Unit _)
				{
					action();
					this.CloseModal(Unit.Default);
				});
			}
		}

		[FullInspector.InspectorButton]
		public void TestIntroAnim()
		{
			// These are inspector test hooks; outside play mode they log an error and do nothing.
			if (!Application.isPlaying)
			{
				Debug.LogError("Game must be running to test this animation");
				return;
			}
			this.Txt_Header.text = "Test Header";
			this.Txt_Message.text = "Test Message";
			this.Txt_Close.text = "Test Action";
			this.Btn_Action.gameObject.SetActive(false);
			base.gameObject.SetActive(true);
			this.Animator.SetTrigger("Intro");
		}

		[FullInspector.InspectorButton]
		public void TestIntroAnimWithActionBtn()
		{
			if (!Application.isPlaying)
			{
				Debug.LogError("Game must be running to test this animation");
				return;
			}
			this.Txt_Header.text = "Test Header";
			this.Txt_Message.text = "Test Message";
			this.Txt_Close.text = "Test Action";
			this.Btn_Action.gameObject.SetActive(true);
			base.gameObject.SetActive(true);
			this.Animator.SetTrigger("Intro");
		}

		[FullInspector.InspectorButton]
		public void TestOutroAnim()
		{
			if (!Application.isPlaying)
			{
				Debug.LogError("Game must be running to test this animation");
				return;
			}
			this.Animator.SetTrigger("Outro");
		}

		public TextMeshProUGUI Txt_Header;

		public TextMeshProUGUI Txt_Message;

		public TextMeshProUGUI Txt_Close;

		public TextMeshProUGUI Txt_Version;

		public Button Btn_Close;

		public Button Btn_Action;

		private Action onVersionActivated;

		private IDisposable actionDisposable = Disposable.Empty;
	}
}
