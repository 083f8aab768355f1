/*
 * Store promotion modal that keeps a CatalogStoreItem from Init. The store button opens the bundle
 * modal for that item and closes this one. The store button's animator is switched on once the
 * intro ends.
 */
using Adic;
using System;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using TMPro;
using AdComm;
using Platforms;

namespace AdComm
{
    public class StorePromoModal : ModalBase
    {
        public Button Btn_ToStore;
        public Button Btn_Close;

        CatalogStoreItem bundleItem;

        void Start()
        {
            Btn_ToStore.OnClickAsObservable().Subscribe(_ => OnClick()).AddTo(gameObject);
            Btn_Close.OnClickAsObservable().Subscribe(CloseModal).AddTo(gameObject);
        }

        public override void Init(params object[] args)
        {
            base.Init(args);
            // Any other argument type leaves bundleItem null, and it is passed on as null.
            bundleItem = args[0] as CatalogStoreItem;
        }

        void OnClick()
        {
            navService.CreateModal("Prefabs/Modals/RMBundleModal", bundleItem);
            CloseModal(Unit.Default);
        }

        public override void OnIntroFinished()
        {
            base.OnIntroFinished();
            Btn_ToStore.animator.enabled = true;
        }
    }
}
