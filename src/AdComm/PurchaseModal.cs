/*
 * Purchase confirmation modal: PurchaseSuccessful plays a sound, starts the intro, shows the item
 * icon and title, and enables the exit button after a short delay.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using Adic;
using AdComm;
using TMPro;

namespace AdComm
{
    public class PurchaseModal : ModalBase
    {
        [Inject]
        private IconService iconService;

        public Image Img_Icon;
        public TextMeshProUGUI Txt_Title;
        public AudioSource audioSource;
        public Button Btn_Exit;
        private IDisposable retryDisposable = Disposable.Empty;

        void Start()
        {
            this.Inject();
        }

        public void PurchaseSuccessful(string iconKey, string purchasedItemName, double purchasedQuantity)
        {
            audioSource.Play();
            Animator.SetBool("Intro",true);
            // A positive quantity is put in front of the name, so 3 and "Crates" give "3 Crates";
            // zero or a negative quantity shows just the name.
            Txt_Title.text = purchasedQuantity > 0 ? string.Format("{0} {1}", purchasedQuantity, purchasedItemName) : purchasedItemName;
            Img_Icon.sprite = iconService.LargeIcon(iconKey);

            Observable.Timer(TimeSpan.FromSeconds(.5f))
                .Subscribe(_ =>
                {
                    Btn_Exit.OnClickAsObservable().Subscribe(CloseModal).AddTo(gameObject);
                }).AddTo(gameObject);
        }
    }
}
