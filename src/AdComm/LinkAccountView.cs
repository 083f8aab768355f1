/*
 * Drives a button that links or unlinks the player's account on the platform the view model
 * monitors. Start hides the object when the view model is disabled; otherwise it picks the
 * platform icon, labels the button from CurrentlyLinked and routes clicks. Each click opens a
 * loading modal kept in loadingModal, which the success and error callbacks close. Errors show a
 * popup, except an already-linked link error, which asks whether to force the link or switch
 * accounts.
 */
using AdComm;
using Adic;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.UI;

namespace AdComm
{
    [RequireComponent(typeof(Button))]
    public class LinkAccountView : MonoBehaviour
    {
        [System.Serializable]
        public class AccountViewIcon
        {
            public Platforms.PlatformType Platform;
            public Sprite Icon;
        }

        #region Inspector Fields
        public TMP_Text Txt_Action;
        public Image Img_Icon;
        public List<AccountViewIcon> Spr_Icons;
        #endregion

        #region Dependency Injection
        [Inject]
        private LinkAccountViewModel viewModel;
        [Inject]
        private NavigationService navService;
        #endregion

        private Button btn_Action;
        private LoadingModal loadingModal;

        private void Start()
        {
            this.Inject();

            if(!this.viewModel.Enabled)
            {
                this.gameObject.SetActive(false);
                return;
            }

            // With no icon entry for the monitored platform the first entry is used, so Spr_Icons
            // must not be empty.
            Img_Icon.sprite = (Spr_Icons.FirstOrDefault(v => v.Platform == viewModel.MonitoredExtension.PlatformType) ?? Spr_Icons[0]).Icon;

            // The label tracks the link state: "Link" when not linked, "Unlink" when linked.
            viewModel.CurrentlyLinked.SubscribeToText(Txt_Action, FormatActionText);

            btn_Action = GetComponent<Button>();

            this.btn_Action.onClick.AsObservable().Subscribe(OnClick);
        }

        private string FormatActionText(bool linked)
        {
            return (linked == false ? "Link" : "Unlink");
        }

        private void OnClick(Unit click)
        {
            // Each click overwrites loadingModal; the callbacks close whatever modal the field
            // holds when they run.
            this.loadingModal = this.navService.CreateModal<LoadingModal>("Prefabs/Modals/LoadingModal");

            if(viewModel.CurrentlyLinked.Value)
            {
                viewModel.UnlinkAccount(() =>
                {
                   this.loadingModal.CloseModal(Unit.Default);
                },
                OnUnlinkError);
            }
            else
            {
                // This first attempt passes false; GetUserConfirmation repeats the call with true
                // once the user agrees.
                viewModel.LinkAccount(false, () =>
                {
                    this.loadingModal.CloseModal(Unit.Default);
                },
                OnLinkError);
            }
        }

        /// <summary>
        /// Closes the loading modal before showing the error popup, so both are never open
        /// together.
        /// </summary>
        private void OnUnlinkError()
        {
            this.loadingModal.CloseModal(Unit.Default);

            this.navService.CreateModal("Prefabs/Modals/PopupModal",
                LocalizationService.Instance.TranslateToken("Unlink.Error.Header"),
                LocalizationService.Instance.TranslateToken("Unlink.Error.Copy"),
	            LocalizationService.Instance.TranslateToken("news and links.coderedemtion.btn_ok.txt_ok"),
                null, false, true);
        }

        /// <summary>
        /// An already-linked error leads to the confirmation question instead of the generic link
        /// error popup.
        /// </summary>
        private void OnLinkError(bool alreadyLinked)
        {
            this.loadingModal.CloseModal(Unit.Default);

            if(alreadyLinked)
            {
                this.GetUserConfirmation();
            }
            else
            {
                this.navService.CreateModal("Prefabs/Modals/PopupModal",
                    LocalizationService.Instance.TranslateToken("Link.Error.Header"),
                    LocalizationService.Instance.TranslateToken("Link.Error.Copy"),
                    LocalizationService.Instance.TranslateToken("news and links.coderedemtion.btn_ok.txt_ok"),
                    null, false, true);
            }
        }

        private void GetUserConfirmation()
        {
            var askModel = new QuestionModal.AskModel
            {
                Header = LocalizationService.Instance.TranslateToken("Switch.Account.Header"),
                Question = LocalizationService.Instance.TranslateToken("Switch.Account.Copy"),
                YesButton = LocalizationService.Instance.TranslateToken("Switch.Account.Yes"),
                NoButton = LocalizationService.Instance.TranslateToken("Switch.Account.No"),
                CancelIsNo = false,
            };
            
            // The answer opens a new loading modal. Only Yes closes it here. It forces the link,
            // and a failure there closes it and shows the link error.
            this.navService.CreateModal<QuestionModal>("Prefabs/Modals/QuestionModal", askModel).OnClick
                .Subscribe(answer =>
                {
                    this.loadingModal = this.navService.CreateModal<LoadingModal>("Prefabs/Modals/LoadingModal");

                    switch(answer)
                    {
                        // The forced link reports failure through OnLinkError again, so a second
                        // already-linked result asks the question again.
                        case QuestionModal.ClickedButton.Yes:
                            this.viewModel.LinkAccount(true, () =>
                            {
                                this.loadingModal.CloseModal(Unit.Default);
                            }, OnLinkError);
                            break;
                        case QuestionModal.ClickedButton.No:
                            this.viewModel.SwitchAccount();
                            break;
                    }
                });
        }
    }
}
