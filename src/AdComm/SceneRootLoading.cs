using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Platforms;
using Platforms.Logger;
using UniRx;
using System.Collections.Generic;
using EvtSys = UnityEngine.EventSystems;
using Adic;
using AdComm.Command;
using Logger = Platforms.Logger.Logger;

namespace AdComm
{
	/// <summary>
	/// Scene root loading.
	/// </summary>
	public partial class SceneRootLoading : MonoBehaviour
	{
		/// <summary>
		/// The login timeout seconds.
		/// </summary>
		private readonly int LOGIN_TIMEOUT_SECONDS = 60;

		/// <summary>
		/// The hold key internet connection check.
		/// </summary>
		private const string HOLD_KEY_CONNECTION_CHECK = "connection-check";

		/// <summary>
		/// The hold key login. 
		/// </summary>
		private const string HOLD_KEY_LOGIN = "login";
		/// <summary>
		/// The hold key import. 
		/// </summary>
		private const string HOLD_KEY_IMPORT = "data-import";
		/// <summary>
		/// The hold key logo. 
		/// </summary>
		private const string HOLD_KEY_LOGO = "logo";

		private bool loginFailed;

		/// <summary>
		/// The login timeout disposable.
		/// </summary>
		private System.IDisposable loginTimeoutDisposable = UniRx.Disposable.Empty;
		/// <summary>
		/// The canvas group.
		/// </summary>
		public CanvasGroup Go_CanvasGroup;
		public Color BackgroundColor2 = Color.white;
		public Image Img_Background;
		public Image Img_Logo2;
		public GameObject Go_PlayFabId;
		public TMPro.TextMeshProUGUI Txt_PlayFabId;
		[Inject] private PlatformAccount platform;
		[Inject] private DataImportCommand dataImport;
		[Inject] private DataService dataService;
		[Inject] private NavigationService navService;

		/// <summary>
		/// The fade duration.
		/// </summary>
		public float FadeDuration;
		private HoldController holds;

		/// <summary>
		/// The log messages.
		/// </summary>
		private System.Text.StringBuilder logMessages = new System.Text.StringBuilder();

		/// <summary>
		/// The logger.
		/// </summary>
		private Logger logger;
		
		/// <summary>
		/// Start this instance.
		/// </summary>
		private IEnumerator Start()
		{
			logger = Logger.GetLogger(this);
			logger.Debug("Starting...");

			// Waiting one frame puts everything below after the first Update.
			yield return null;

			// capture calls to Unity's debug logs and save them so we can display
			// them during error states.
			Application.logMessageReceived += RecordUnityLog;

			// do the same as above except for logs we've published
			Logger.PublishEvent += RecordLoggerLog;

			this.Inject();

			holds = new HoldController();
			// OnHoldsReleased runs once every hold key published below has been released.
			holds.MonitorHolds().Subscribe(OnHoldsReleased);

			VerifyInternetConnection();

			Txt_PlayFabId.GetComponent<Selectable>().OnPointerClickAsObservable().Subscribe(_ => OnPlayFabIdClicked());

			platform.OnLogin.Subscribe(ev => {
				// The text is used as a format string with {0} as the id placeholder. The id row
				// is hidden if the text still reads "{0}" after formatting.
				Txt_PlayFabId.text = string.Format(Txt_PlayFabId.text, ev.PlayFabId);
				Go_PlayFabId.SetActive(Txt_PlayFabId.text != "{0}");
			});

		}

		/// <summary>
		/// Sets up log capture.
		/// </summary>
		private void RecordUnityLog(string condition, string stacktrace, LogType type)
		{
			logMessages.AppendFormat("[{0}] {1}\n{2}\n\n", type, condition, stacktrace);
		}

		/// <summary>
		/// Records logs from our logger.
		/// </summary>
		private void RecordLoggerLog(LogEntry log)
		{
			logMessages.AppendFormat("[{0}] {1}\n{2}\n\n", log.LogLevel, log.Message, log.Exception != null ? log.Exception.StackTrace : string.Empty);
		}

		/// <summary>
		/// Copies the log to clipboard.
		/// </summary>
		private void CopyLogToClipboard()
		{
			UniPasteBoard.SetClipBoardString(logMessages.ToString());
		}

		/// <summary>
		/// Verifies the internet connection.
		/// </summary>
		private void VerifyInternetConnection()
		{
			// The connection hold is taken before the check, so the holds cannot all clear while
			// the retry popup is open.
			MessageBroker.Default.Publish(new HoldController.HoldReleaseEvent(HOLD_KEY_CONNECTION_CHECK, HoldController.HoldReleaseEvent.Type.Hold));

			if (Application.internetReachability == NetworkReachability.NotReachable)
				navService.CreateModal("Prefabs/Modals/PopupModal", Translate("internet.connection.header"), Translate("internet.connection.body"), Translate("purchase.failedcontent.panel.img_background.btn_action.txt_close"), (System.Action)VerifyInternetConnection, true, false);
			else
			{
				MessageBroker.Default.Publish(new HoldController.HoldReleaseEvent(HOLD_KEY_CONNECTION_CHECK, HoldController.HoldReleaseEvent.Type.Release));

                StartCoroutine(LogoManager());

				MessageBroker.Default.Publish(new HoldController.HoldReleaseEvent(HOLD_KEY_LOGIN, HoldController.HoldReleaseEvent.Type.Hold));
			    // The login hold is published before the call so a quick callback cannot release a
			    // hold that was never taken.
			    platform.Login(OnLoginSuccess, OnLoginFailed);

				// If platform.OnLogin emits nothing within LOGIN_TIMEOUT_SECONDS, OnLoginTimeout
				// locks the player out.
				loginTimeoutDisposable = UniRx.Observable.Timeout(platform.OnLogin, System.TimeSpan.FromSeconds(LOGIN_TIMEOUT_SECONDS))
					.DoOnError(OnLoginTimeout)
					.Subscribe();
			}
		}

		/// <summary>
		/// Logins the success.
		/// </summary>
		private void OnLoginSuccess(PlayFab.ClientModels.LoginResult result)
		{
			// A result that arrives after a timeout or failure is ignored, so no import starts
			// behind the lock-out popup.
			if (loginFailed)
			{
				return;
			}

			loginTimeoutDisposable.Dispose();


			// The import hold is taken before the login hold is released so the set of holds never
			// becomes empty between the two steps.
			MessageBroker.Default.Publish(new HoldController.HoldReleaseEvent(HOLD_KEY_IMPORT, HoldController.HoldReleaseEvent.Type.Hold));
			dataImport.Execute(dataService, OnDataServiceComplete);

			MessageBroker.Default.Publish(new HoldController.HoldReleaseEvent(HOLD_KEY_LOGIN, HoldController.HoldReleaseEvent.Type.Release));

		}

		private void OnLoginFailed(PlayFab.PlayFabError error)
		{
			Debug.LogErrorFormat("Locking out, title=[{0}], platform=[{1}], error=[{2}]", "Unable to authenticate", platform.Active, error);
			loginFailed = true;
			loginTimeoutDisposable.Dispose();

			navService.CreateModal("Prefabs/Modals/PopupModal", "Unable to authenticate", "We're having trouble logging you in!  Please try again later.", "Quit", (System.Action)Application.Quit, true, false, (System.Action)CopyLogToClipboard);
		}

		private void OnLoginTimeout(System.Exception exception)
		{
			Debug.LogErrorFormat("Locking out: TimeoutException");
			loginFailed = true;

			navService.CreateModal("Prefabs/Modals/PopupModal", "Unable to authenticate", "We're having trouble logging you in!  Please try again later.", "Quit", (System.Action)Application.Quit, true, false, (System.Action)CopyLogToClipboard);
		}

		/// <summary>
		/// Raises the holds released event.
		/// </summary>
		private void OnHoldsReleased(string summary)
		{
			logger.Debug("All holds released, loading next scene...");
			logger.Trace("Holds summary: \n" + summary);

			// The loading scene's EventSystem and AudioListener are removed before the next scene
			// is added on top, so only one of each is left.
			var eventSystem = FindObjectOfType<EvtSys.EventSystem>();
			if (eventSystem != null)
			{
				Destroy(eventSystem.gameObject);
			}

			var audioListener = FindObjectOfType<AudioListener>();
			if (audioListener != null)
			{
				Destroy(audioListener);
			}

			// The next scene (build index 2, after Boot and this one) is loaded additively, then five
			// frames are skipped before switching to it and fading this one out.
			SceneManager.LoadSceneAsync(2, LoadSceneMode.Additive)
				.AsObservable().DelayFrame(5).Subscribe(_ => OnNextSceneLoaded());

			System.Action setNextLanguageCallBack = delegate ()
			{
				dataService.UpdateLocalization(AdComm.LocalizationService.Instance.CurrentLanguage, delegate {
					LocalizationService.Instance.SetLanguage(LocalizationService.Instance.CurrentLanguage);
				});
			};

			// English is always loaded first, and the current language is then loaded on top of
			// it. If the current language is English, this runs once.
			if (AdComm.LocalizationService.Instance.CurrentLanguage == SystemLanguage.English)
			{
				setNextLanguageCallBack();
			}
			else
			{
				dataService.UpdateLocalization(SystemLanguage.English, setNextLanguageCallBack);
			}
		}

		/// <summary>
		/// Raises the data service complete event.
		/// </summary>
		private void OnDataServiceComplete()
		{
			MessageBroker.Default.Publish(new HoldController.HoldReleaseEvent(HOLD_KEY_IMPORT, HoldController.HoldReleaseEvent.Type.Release));
		}

		/// <summary>
		/// Raises the destroy event.
		/// </summary>
		private void OnDestroy()
		{
			holds.Dispose();

			Application.logMessageReceived -= RecordUnityLog;
			Logger.PublishEvent -= RecordLoggerLog;
		}

		/// <summary>
		/// Logos the manager.
		/// </summary>
		/// <returns>The manager.</returns>
		private IEnumerator LogoManager()
		{
			// Tap hold
			MessageBroker.Default.Publish(new HoldController.HoldReleaseEvent(HOLD_KEY_LOGO, HoldController.HoldReleaseEvent.Type.Hold));
			yield return null;

			// Release hold
			MessageBroker.Default.Publish(new HoldController.HoldReleaseEvent(HOLD_KEY_LOGO, HoldController.HoldReleaseEvent.Type.Release));
		}
		/// <summary>
		/// Raises the next scene loaded event.
		/// </summary>
		private void OnNextSceneLoaded()
		{
            // The second loaded scene is the one added above; it becomes the active scene before
            // this scene (build index 1) is unloaded after the fade.
            SceneManager.SetActiveScene(SceneManager.GetSceneAt(1));

			Go_CanvasGroup.DOFade(0f, FadeDuration).OnComplete(delegate {
				// The complete event is published before this scene unloads, and SceneRootGame
				// waits for it before showing the welcome modal.
				MessageBroker.Default.Publish(new SceneRootLoadingCompleteEvent());
				SceneManager.UnloadSceneAsync(1);
			});
		}

		/// <summary>
		/// Raises the play fab id clicked event.
		/// </summary>
		private void OnPlayFabIdClicked()
		{
			// Without a PlayFab id nothing is copied and no "Copied" text appears.
			var playFabId = platform.LastLoginResult.PlayFabId;
			if (string.IsNullOrEmpty(playFabId))
				return;

			UniPasteBoard.SetClipBoardString(playFabId);

			// A copy of the id text is used as a floating "Copied to clipboard" label that rises
			// 40 units and fades over one second, then is destroyed.
			var particle = Instantiate(Txt_PlayFabId.gameObject).GetComponent<TMPro.TextMeshProUGUI>();
			particle.transform.SetParent(Txt_PlayFabId.transform.parent.transform.parent);
			particle.transform.localScale = Vector2.one;
			particle.text = "Copied to clipboard";
			particle.alignment = TMPro.TextAlignmentOptions.Center;
			particle.raycastTarget = false;

			var playFabIdRect = Go_PlayFabId.GetComponent<RectTransform>();
			var textRect = particle.GetComponent<RectTransform>();
			textRect.anchoredPosition = new Vector2(-50, 50);
			textRect.anchorMin = new Vector2(0.5f, 0f);
			textRect.anchorMax = new Vector2(0.5f, 0f);
			textRect.sizeDelta = playFabIdRect.sizeDelta;

			textRect.DOMoveY(40, 1).SetRelative().OnComplete(delegate {
				Destroy(particle.gameObject);
			});
			DOTween.To(() => Color.white, x => particle.color = x, new Color(255, 255, 255, 0), 1).SetEase(Ease.Linear);
		}

		private string Translate(string token)
		{
			return LocalizationService.Instance.TranslateToken(token);
		}
	}
}
