/*
 * Grants a one-time soft-currency bonus when the player logs in to Kongregate. Clicks go to a
 * guest sign-in modal or to the Kongregate window. Start injects dependencies and listens once for
 * login. It then calls Init at once, or after the manager's ready event if the API is not yet
 * available. The GameModel flag under FLAG_KEY is shared state that keeps the bonus from being
 * granted twice.
 */
using Adic;
using AdComm.Command;
using AdComm.Service.Save;
using Kongregate;
using System;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace AdComm
{
	public class KongregateButtonPresenter : MonoBehaviour
	{
		private void Start()
		{
			this.Inject();
			Observable.FromEvent(delegate(Action handler)
			{
				KongregateManager.eventLoginComplete += handler;
			}, delegate(Action handler)
			{
				KongregateManager.eventLoginComplete -= handler;
			}).Take(1).Subscribe(delegate(Unit _)
			{
				this.OnLogin();
			}).AddTo(base.gameObject);
			// A null API means the manager is not ready yet, and Init must wait because it
			// dereferences the API right away.
			if (KongregateAPI.GetAPI() == null)
			{
				Observable.FromEvent(delegate(Action handler)
				{
					KongregateManager.eventReady += handler;
				}, delegate(Action handler)
				{
					KongregateManager.eventReady -= handler;
				}).Take(1).Subscribe(delegate(Unit _)
				{
					this.Init();
				}).AddTo(base.gameObject);
				return;
			}
			this.Init();
		}

		private void Init()
		{
			this.gameObject.SetActive(true);
			this.api = KongregateAPI.GetAPI();
			this.api.Mobile.ButtonSetNativeRendering(false);
			if (!this.api.Services.IsGuest())
			{
				this.OnLogin();
			}
			Button button = base.GetComponent<Button>();
			button.OnClickAsObservable().Subscribe(delegate(Unit _)
			{
				this.OnButtonClick();
			}).AddTo(this.gameObject);
		}

		private void OnLogin()
		{
			// OnLogin can run twice, once from Init for a signed-in player and once from the login
			// event. The flag is set before the dispatch, so the second call finds it on and
			// grants nothing.
			if (this.gameModel.Flags.TryGetValue(FLAG_KEY, GameModel.FLAG_OFF) == GameModel.FLAG_OFF)
			{
				this.gameModel.Flags[FLAG_KEY] = GameModel.FLAG_ON;
				Action onSuccess = delegate()
				{
					this.saveService.Save(null, SaveService.SaveLocation.Local);
				};
				this.dispatcher.Dispatch<GrantRewardCommand>(new object[]
				{
					new RewardModel
					{
						Reward = RewardModel.RewardType.Resources,
						RewardId = Resources.GetByCurrency("SC").Id,
						Value = 100.0
					},
					onSuccess
				});
			}
		}

		private void OnButtonClick()
		{
			if (this.api.Services.IsGuest())
			{
				this.navService.CreateModal("Prefabs/Modals/KongregateModal", new object[0]);
				return;
			}
			this.api.Mobile.OpenKongregateWindow();
		}

		private const string FLAG_KEY = "KongBonusAwarded";

		[Inject]
		private NavigationService navService;

		[Inject]
		private GameModel gameModel;

		[Inject]
		private SaveService saveService;

		[Inject]
		private ICommandDispatcher dispatcher;

		private KongregateAPI api;
	}
}
