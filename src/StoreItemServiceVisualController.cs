/*
 * Turns store purchase events into modals. The platform store's start event opens a loading modal;
 * platform and process failures show a localized popup; each successful purchase shows a modal per
 * reward. Every subscription made in Start is tied to this GameObject's lifetime through AddTo.
 * The platform store is taken from the store item service, so injection has to come first.
 */
using System;
using Adic;
using AdComm;
using UniRx;
using UnityEngine;

public class StoreItemServiceVisualController : MonoBehaviour
{
    [Inject] private NavigationService navService;
    [Inject] private AdComm.StoreItemService storeItemService;
    [Inject] private AdComm.GameModel model;
    private Platforms.IPlatformStore platformStore;

    private LoadingModal loadingModal;

    private void Start()
    {
        // The services are injected fields, so Inject must run before they are used below.
        this.Inject();
        storeItemService.PurchaseProcessSucceeded.Subscribe(ShowSuccess).AddTo(gameObject);
        storeItemService.PurchaseProcessFailed.Subscribe(OnPurchaseProcessFailed).AddTo(gameObject);
        platformStore = storeItemService.PlatformStore;
        platformStore.OnPurchaseStart.Subscribe(OnPurchaseStarted).AddTo(gameObject);
        platformStore.OnPurchaseFail.Subscribe(OnPurchaseFailed).AddTo(gameObject);
    }

    private void OnPurchaseStarted(Platforms.PurchaseEvent ev)
    {
        // The reference is kept so the success and failure handlers can close this modal.
        loadingModal = navService.CreateModal<LoadingModal>("Prefabs/Modals/LoadingModal", new object[0]);
    }

    private void OnFirstTimeBundle(Platforms.CatalogStoreItem bundle)
    {
        var data = new object[] { bundle };
        navService.CreateModal("Prefabs/Store/StorePromoModal", data);
    }

    private void OnPurchaseFailed(Platforms.PurchaseEvent ev)
    {
        // Each handler closes the loading modal only if a purchase start opened one: a restored
        // purchase arrives without a start.
        if (loadingModal != null) loadingModal.CloseModal(Unit.Default);
        // A "UserCancelled" error closes the loading modal but shows no popup.
        if (ev.Error.ErrorMessage != "UserCancelled")
        {
            ShowPopupMessage(LocalizationService.Instance.TranslateToken("purchase.failedcontent.panel.img_background.txt_header"), ev.Error.ErrorMessage, LocalizationService.Instance.TranslateToken("general.close"), null);
        }
    }

    private void OnPurchaseProcessFailed(Unit _)
    {
        if (loadingModal != null) loadingModal.CloseModal(Unit.Default);
        // A process failure has no error text of its own, so it shows a generic localized failure
        // message.
        ShowPopupMessage(LocalizationService.Instance.TranslateToken("purchase.failedcontent.panel.img_background.txt_header"), LocalizationService.Instance.TranslateToken("general.failure"), LocalizationService.Instance.TranslateToken("general.close"), null);
    }

    private void ShowPopupMessage(string title, string message, string button, Action onClose)
    {
        // Closes the held loading modal again before opening the popup.
        if (loadingModal != null)
        {
            loadingModal.CloseModal(Unit.Default);
        }

        // Create a PopupModal with the specified content.
        var data = new object[] { title, message, button, onClose, false, true };
        navService.CreateModal("Prefabs/Modals/PopupModal", data);
    }

    /// <summary>
    /// Handles the rewards in order. Each currency or resource reward, and each experiment reward,
    /// opens its own modal, so a bundle with three such rewards opens three.
    /// </summary>
    private void ShowSuccess(AdComm.PurchaseSuccessfulData data)
    {
        if (loadingModal != null) loadingModal.CloseModal(Unit.Default);
        var icon = string.Empty;
        AdComm.Resources.ResourceModel resource = null;
        foreach (var reward in data.Item.Rewards)
        {
            switch (reward.Reward)
            {
                case AdComm.RewardModel.RewardType.VirtualCurrency:
                    // Virtual currency rewards are resolved by currency id, while the Resources
                    // case below resolves by resource id.
                    resource = AdComm.Resources.GetByCurrency(reward.RewardId);
                    if (resource != AdComm.Resources.None)
                    {
                        icon = resource.Id;
                    }
                    
                    // The scientist resource gets the science celebration with the purchase bonus;
                    // any other resource gets the standard purchase modal with quantity 0.
                    if (resource == AdComm.Resources.Get("scientist"))
                    {
                        ShowScienceSuccess(resource, reward.Description, data.Bonus);
                    }
                    else
                    {
                        ShowSuccess(icon, reward.Description, 0);
                    }

                    break;
                case AdComm.RewardModel.RewardType.Resources:
                    resource = AdComm.Resources.Get(reward.RewardId);
                    if (resource != AdComm.Resources.None)
                    {
                        icon = resource.Id;
                    }

                    if (resource == AdComm.Resources.Get("scientist"))
                    {
                        ShowScienceSuccess(resource, reward.Description, data.Bonus);
                    }
                    else
                    {
                        ShowSuccess(icon, reward.Description, 0);
                    }

                    break;
                case AdComm.RewardModel.RewardType.Experiment:
                    var experiment = model.Experiments.Find(v => v.Id == reward.RewardId);
                    ShowSuccess(experiment.IconKey, experiment.Name, 0);
                    break;
                // Generator output rewards, like any type not listed, open no modal.
                case AdComm.RewardModel.RewardType.GeneratorBaseOutput:
                    break;
            }
        }
    }

    private void ShowSuccess(string icon, string displayString, uint quantity)
    {
        var modal = navService.CreateModal<AdComm.PurchaseModal>("Prefabs/Modals/PurchaseModal", new object[0]);
        modal.PurchaseSuccessful(icon, displayString, (int)quantity);
    }

    /// <summary>
    /// The celebration modal gets the resource id, a localized title, the reward description and
    /// the reset bonus.
    /// </summary>
    private void ShowScienceSuccess(AdComm.Resources.ResourceModel resource, string displayString, double resetBonus)
    {
        var title = LocalizationService.Instance.TranslateToken("science.purchased");
        var modal = navService.CreateModal<AdComm.ScienceCelebrationModal>("Prefabs/Modals/ScienceCelebrationModal", new object[0]);
        modal.Setup(resource.Id, title, displayString, resetBonus);
    }
}
